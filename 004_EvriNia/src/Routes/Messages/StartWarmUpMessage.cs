/*
 * Carries resistance, race mode and power control settings, all fixed at construction.
 * StartCoolDownMessage adds nothing; it passes the same values to the base constructor.
 */
namespace EvriNia.Routes.Messages
{
    public class StartWarmUpMessage
    {
        public int Resistance { get; private set; }
        public bool RaceMode { get; private set; }
        public bool PowerControl { get; private set; }

        public StartWarmUpMessage(int resistance, bool raceMode, bool powerControl)
        {
            Resistance = resistance;
            RaceMode = raceMode;
            PowerControl = powerControl;
        }
    }

    /// <summary>
    /// As a subclass, a cool-down message also passes any type check for StartWarmUpMessage.
    /// </summary>
    public class StartCoolDownMessage : StartWarmUpMessage
    {
        public StartCoolDownMessage(int resistance, bool raceMode, bool powerControl) : base(resistance, raceMode, powerControl)
        {
        }
    }
}
