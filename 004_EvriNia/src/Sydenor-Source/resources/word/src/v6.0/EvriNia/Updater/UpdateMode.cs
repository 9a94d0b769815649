namespace EvriNia.Updater
{
    public enum UpdateMode
    {
        StartupCheck = 0,
        ExplicitCheck = 1
    }
}
