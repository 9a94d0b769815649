/*
 * Tracks switches between pedaling and not pedaling and reports one-shot auto-resume, auto-pause
 * and auto-stop events. The caller feeds CheckPedaling with wall-clock time or CheckNotPedaling
 * with training time on each check. The first call after a switch only records when the new state
 * began and returns null. Later calls return a PedalingChange once a threshold is crossed, then
 * return null until the next switch or a further step.
 */
using System;

public class PedalingChange
{
    public PedalingChange(PedalingChangeType changeType, bool isPedaling)
    {
        this.ChangeType = changeType;
        this.IsPedaling = isPedaling;
    }

    public PedalingChangeType ChangeType { get; private set; }
    public bool IsPedaling { get; private set; }
}

public class PedalingChecker
{
    private const float AutoPauseTime = 3.0F;
    private const float AutoStopTime = 7200.0F; // 2 hours

    private DateTime pedalingStartTime = DateTime.Now;
    private double notPedalingTrainingTime;
    private PedalingChangeType lastChangeType;

    public bool IsPedaling { get; private set; }

    public PedalingChange CheckPedaling(DateTime time)
    {
        if (!this.IsPedaling)
        {
            this.IsPedaling = true;
            this.lastChangeType = PedalingChangeType.None;
            this.pedalingStartTime = time;
            return null;
        }

        if (this.lastChangeType == PedalingChangeType.AutoResume)
            return null;

        // Time since pedaling began: with start t and time t + 3 s the threshold is met and
        // AutoResume is returned once.
        var notPedalingTime = time - this.pedalingStartTime;
        if (notPedalingTime >= TimeSpan.FromSeconds(AutoPauseTime))
        {
            return this.CreateChange(PedalingChangeType.AutoResume);
        }

        return null;
    }

    public PedalingChange CheckNotPedaling(double trainingTime)
    {
        if (this.IsPedaling)
        {
            this.IsPedaling = false;
            this.lastChangeType = PedalingChangeType.None;
            this.notPedalingTrainingTime = trainingTime;
            return null;
        }

        if (this.lastChangeType == PedalingChangeType.AutoStop)
            return null;

        // AutoStop is tested before the AutoPause guard, so a stop can still follow a pause: not
        // pedaling from training time 100, the pause fires at 103 and the stop at 7300.
        var notPedalingInterval = TimeSpan.FromSeconds(trainingTime - this.notPedalingTrainingTime);
        if (notPedalingInterval >= TimeSpan.FromSeconds(AutoStopTime))
        {
            return this.CreateChange(PedalingChangeType.AutoStop);
        }

        if (this.lastChangeType == PedalingChangeType.AutoPause)
            return null;

        if (notPedalingInterval >= TimeSpan.FromSeconds(AutoPauseTime))
        {
            return this.CreateChange(PedalingChangeType.AutoPause);
        }

        return null;
    }

    public PedalingChange CreateChange(PedalingChangeType changeType)
    {
        this.lastChangeType = changeType;
        // The flag is the state at this moment, so AutoPause and AutoStop carry false and
        // AutoResume carries true.
        return new PedalingChange(changeType, this.IsPedaling);
    }
}
