/*
 * Update run modes; Silent and Normal alias the two checks, and Debug is 2.
 */
namespace EvriNia.Updater
{
    public enum UpdateMode
    {
        StartupCheck = 0,
        ExplicitCheck = 1,
        Silent = StartupCheck, Normal = ExplicitCheck, Debug
    }
}
