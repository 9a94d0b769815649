namespace alroVel.Training.Member
{
    /// <summary>
    /// The rider started or stopped pedalling (for a while), or has not pedalled for too long.
    /// </summary>
    public class dravivioPedalingChange
    {
        public dravivioPedalingChange(dravivioPedalingChangeType changeType, bool isPedaling)
        {
            ChangeType = changeType;
            IsPedaling = isPedaling;
        }

        public dravivioPedalingChangeType ChangeType { get; private set; }

        public bool IsPedaling { get; private set; }
    }
}
