namespace alroVel.Device
{
    /// <summary>
    /// The kind of source a value was read from; it decides the value's priority.
    /// </summary>
    public enum ReaderSource
    {
        OtherSource,
        Simulator,
        HeartRateSensor,
        ComboSensor,
        PowerMeter_general,
        PowerMeter_Pedal,
        PowerMeter_Crank,
        PowerMeter_RearHub,
        PowerMeter_PowerCal,
        FTMS,
        Cyclus2,
        SRM_trainer,
        Kettler,
        JetBlack,
        KineticInRide,
        Bkool_trainer,
    }

    /// <summary>
    /// Priorities of the values by their source: of two valid values of one attribute the one with the higher priority is used.
    /// </summary>
    public static class dravivioDevicePriorities
    {
        public static int GetPriorityForReader(ReaderSource source, dravivioAttribute attribute)
        {
            switch (source)
            {
                case ReaderSource.PowerMeter_Pedal:
                    return 100;
                case ReaderSource.PowerMeter_Crank:
                    return 99;
                case ReaderSource.PowerMeter_RearHub:
                    return 98;
                case ReaderSource.PowerMeter_general:
                    return 97;
                case ReaderSource.HeartRateSensor:
                case ReaderSource.ComboSensor:
                    // a sensor made for the attribute is better than a trainer which reports it too
                    return attribute == dravivioAttribute.Power ? 60 : 100;
                case ReaderSource.PowerMeter_PowerCal:
                    // power estimated from the heart rate
                    return 60;
                case ReaderSource.OtherSource:
                    return 10;
                default:
                    // trainers and the simulator
                    return 90;
            }
        }
    }
}
