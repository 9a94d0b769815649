namespace EvriNia
{
    /// <summary>
    /// Published when the application exits.
    /// </summary>
    public class OnExitMessage
    {
    }
}
