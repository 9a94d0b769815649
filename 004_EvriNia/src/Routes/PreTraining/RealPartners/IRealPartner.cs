/*
 * A training partner backed by a user and screen information.
 */
using alroVel.User;
using EvriNia.Helper;

namespace EvriNia.Routes.PreTraining.RealPartners
{
    public interface IRealPartner
    {
        dravivioUser User { get; }
        ScreenInfo Screen { get; }
    }
}
