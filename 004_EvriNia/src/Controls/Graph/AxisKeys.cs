/*
 * String keys naming graph axes; power, cadence and pedalBalance match the keys
 * AxisDistanceConverter switches on.
 */
namespace EvriNia.Controls.Graph
{
    public static class AxisKeys
    {
        public const string Time = "time";
        public const string Power = "power";
        public const string Speed = "speed";
        public const string Slope = "slope";
        public const string Rate = "rate";
        public const string Cadence = "cadence";
        public const string PedalBalance = "pedalBalance";
    }
}
