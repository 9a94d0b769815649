namespace EvriNia.Controls
{
    /// <summary>
    /// Asks the open detail popup to close.
    /// </summary>
    public class CloseDetailMessage
    {
    }
}
