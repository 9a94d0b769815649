namespace alroVel.Training
{
    /// <summary>
    /// The simulator trainer's power setting when it is not a power in W.
    /// </summary>
    public enum dravivioPowerSimulator
    {
        None = -1
    }
}
