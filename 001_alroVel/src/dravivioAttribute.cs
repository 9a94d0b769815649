namespace alroVel
{
    /// <summary>
    /// Measured or computed quantity. The values are the server's attribute ids (activity time series "atributeid",
    /// lap "aggregateid"), also sent to the 3D client as the sample type.
    /// </summary>
    public enum dravivioAttribute
    {
        /// <summary>Ridden distance in m.</summary>
        Distance = 1,
        /// <summary>Speed in m/s.</summary>
        Speed = 2,
        /// <summary>Altitude in m.</summary>
        Altitude = 3,
        /// <summary>Cadence in rpm.</summary>
        Cadence = 4,
        /// <summary>Heart rate in bpm.</summary>
        HeartRate = 5,
        /// <summary>Power in W.</summary>
        Power = 6,
        /// <summary>Slope in %.</summary>
        Slope = 7,
        Latitude = 8,
        Longitude = 9,
        /// <summary>Share of the left pedal's power in %.</summary>
        PowerBalance = 10,
        NormalizedPower = 11,
        /// <summary>Power in W per kg of the rider.</summary>
        PowerKg = 12,
        /// <summary>Power in % of the rider's FTP.</summary>
        PowerFTP = 13,
        /// <summary>Work in kJ.</summary>
        Work = 14,
        /// <summary>Target power in W.</summary>
        Target = 15,

        /// <summary>
        /// The aliases share the numbers above, so they are the same attribute. ToString of such a
        /// value may give any of the equal names. Keep every number as the server expects it.
        /// </summary>
        Dest = Distance,
        ATT_TRIP_DRIVEN_DISTANCE = Distance,
        WHEEL_ROTATION = Distance,
        SPEED = Speed,
        SpeedInKmh = Speed,
        Heartrate = HeartRate,
        Heart = HeartRate,
        POWER = Power,
        PedalBalance = PowerBalance,
        PEDAL_BALANCE = PowerBalance,
    }
}
