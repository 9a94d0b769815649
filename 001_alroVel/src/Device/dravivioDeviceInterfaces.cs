namespace alroVel.Device
{
    public interface dravivioIDeviceRemoteControl
    {
        event RemoteControlAction OnRemoteControlAction;
    }

    /// <summary>
    /// A device with its own display and training program (Kettler, Cyclus2), told about the training.
    /// </summary>
    public interface dravivioIDeviceTrainingController
    {
        string TrainingDisplayText { get; set; }
        string ResistanceText { get; set; }
        void StartTraining();
        void PauseTraining();
        void ResumeTraining();
        void EndTraining();
    }

    /// <summary>
    /// The rider and bike as the devices need them for their computations.
    /// </summary>
    public interface dravivioIDeviceEnvironment
    {
        /// <summary>Rider and bike in kg.</summary>
        double Weight { get; }
        /// <summary>Wheel circumference in m.</summary>
        double Circumference { get; }
        double GearRatio { get; }
    }
}
