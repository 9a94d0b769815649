/*
 * Receives a remote-control action through a single callback.
 */
using alroVel.Device;

namespace EvriNia.Training
{
    public interface IRemoteControlActionHandler
    {
        void OnRemoteControlAction(RemoteControlActionType action);
    }
}
