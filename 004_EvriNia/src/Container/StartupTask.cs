/*
 * Contract for a task that runs when Start is called.
 */
namespace EvriNia.Container
{
    public interface StartupTask
    {
        void Start();
    }
}
