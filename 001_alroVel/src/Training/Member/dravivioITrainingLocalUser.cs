namespace alroVel.Training.Member
{
    /// <summary>
    /// Support pedaling check for ble or ant compatiable trainer , however thse trainer support advance pedal data in default
    /// </summary>
    public interface dravivioITrainingLocalUser:dravivioITrainingMember
    {
       

        /// <summary>
        /// Only the local user exposes this event; the base member interface has no pedal data.
        /// </summary>
        event alroVel.Device.Controller.dravivioDevicePedalCheck.PedalAdvanceDataAction OnAdvanceDataReceived;

        
    }
}
