namespace alroVel.Training.Profile
{
    /// <summary>
    /// Local member, has higher permission (Besides super permission of dravivioITrainingProfileMember)
    /// 1. change the control
    /// 2. Choose to pause or resume
    /// </summary>
    public interface dravivioITrainingProfileLocalMember:dravivioITrainingProfileMember
    {
        /// <summary>
        /// Only the local member exposes Slope, and only as read-only.
        /// </summary>
        double Slope { get; }

       
    }
}
