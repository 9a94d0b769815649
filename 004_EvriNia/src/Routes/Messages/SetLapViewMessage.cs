/*
 * Pairs a lap number with its lap object; both are set once and read-only afterwards.
 */
using alroVel.Activity;

namespace EvriNia.Routes.Messages
{
    public class SetLapViewMessage
    {
        public int LapNumber { get; private set; }
        public dravivioActivityLap Lap { get; private set; }
        public SetLapViewMessage(int lapNr, dravivioActivityLap lap)
        {
            LapNumber = lapNr;
            Lap = lap;
        }
    }
}
