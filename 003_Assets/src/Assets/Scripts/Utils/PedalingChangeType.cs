/// <summary>
/// Four values naming a pedaling change; None means no change.
/// </summary>
public enum PedalingChangeType
{
    None,
    AutoPause,
    AutoResume,
    AutoStop
}
