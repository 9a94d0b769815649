namespace alroVel.Device.Trainer
{
    //Device status ready for traning, need widely for indoor
    //If use ant+, the prevoius status is decided by dravivioDeviceAntScanner.dravivioDeviceAntStatus
    //If use bluetooth, there is no such control.
    public enum dravivioDeviceTrainingReadyStatus
    { 
        OK,
        MissingSpeed,
        MissingPower,
        MissingSecondPedal,

        /// <summary>
        /// Ready is an alias of OK. Both are zero, the enum default.
        /// </summary>
        Ready = OK
    }
}
