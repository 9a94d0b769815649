/*
 * Severity levels of a message, ordered from Info up to Fatal.
 */
namespace alroVel.Message
{
    public enum alroVelMessageLevel
    {
        Info,
        Warn,
        Error,
        Fatal
    }
}
