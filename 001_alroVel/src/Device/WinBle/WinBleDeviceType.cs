namespace alroVel.Device.WinBle
{
    /// <summary>
    /// Values are explicit and run without gaps from 0 to 14. General is zero, so it is also the
    /// value of an unset type.
    /// </summary>
    public enum WinBleDeviceType
    {
        //General Fitness sensor, support HR, cadence, speed
        General = 0,
        //Oevolution remote control, OReady Control
        OSyncRemoteControl = 1,
        //Wahoo Kickr
        WahooKickr = 2,
        //Tacx Trainer
        TacxTrainer=3,
        //Kinetic In Ride trainer
        KineticInRide=4,
        //Kinetic Smart trainer
        KineticSmart=5,
        //SRM trainer
        SRMTrainer=6,
        //Elite trainer
        EliteTrainer=7,
        //BKOOL smart trainer
        Bkool=8,
        //Talrodor JetBlack 
        JetBlack=9,
        //Talrodor Magnus
        TalroDorMagnusOrHammer = 10,
        //Talrodor Powerbeam Pro
        TalroDorPowerBeam=11,
        //TalroDor Phantom5
        TalroDorPhantom5=12,
        //Kettler trainer
        Kettler=13,
        //Autograph ftms device
        FTMS=14
    }
}
