/*
 * Carries a race-mode flag at warm-up end. CoolDownFinishedMessage has no data and is published by
 * RouteTrainingWindowsHolder.OnClosing.
 */
namespace EvriNia.Routes.Messages
{
    public class WarmUpFinishedMessage
    {
        public bool RaceMode { get; private set; }
        public WarmUpFinishedMessage(bool raceMode)
        {
            RaceMode = raceMode;
        }
    }

    public class CoolDownFinishedMessage
    {

    }
}
