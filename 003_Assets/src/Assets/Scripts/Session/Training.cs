/*
 * Keeps a training's state and clock. Training moves through Prepared, Running, Paused and
 * Finished and records each pause, while TrainingTimer stores the running intervals as start/end
 * pairs on a total time line read from a shared clock function. Start, Pause, Resume and Finish
 * act only from their allowed states, drive the timer's Start, Stop and Freeze, and raise
 * OnStateChanged after each change. Pause starts are kept in running seconds and mapped back to
 * total time on resume, so a pause's duration is its gap on the total line. Timer members lock one
 * object, so a query sees one consistent set of intervals.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Start leads from Prepared to Running, Pause and Resume switch between Running and Paused, and
/// Finish leads from Running or Paused to Finished.
/// </summary>
public enum TrainingState
{
    Prepared,
    Running,
    Paused,
    Finished
}

public class Pause
{
    public Pause(double startTime)
    {
        StartTime = startTime;
    }

    // running time at which the pause began, in seconds
    public double StartTime { get; private set; }

    /// <summary>
    /// Total seconds the pause lasted, set by Resume; a pause that the training finishes in keeps
    /// 0.
    /// </summary>
    public double Duration { get; set; }
}

/// <summary>
/// State and clock of a training. "Total" times count seconds from the start (pauses included),
/// "elapsed" times count running seconds only. The clock reads VTTimestamp seconds.
/// </summary>
public class Training
{
    /// <summary>
    /// Shared with the timer so both read the same time base.
    /// </summary>
    private readonly Func<double> clock;
    private TrainingState state = TrainingState.Prepared;

    public Training()
        : this(() => VTTimestamp.Now)
    {
    }

    public Training(Func<double> clock)
    {
        this.clock = clock;
        Timer = new TrainingTimer(clock);
        Pauses = new List<Pause>();
    }

    public event Action OnStateChanged;

    public TrainingTimer Timer { get; private set; }

    public List<Pause> Pauses { get; private set; }

    public DateTime StartTimeUTC { get; private set; }

    public bool IsPrepared { get { return state == TrainingState.Prepared; } }
    public bool IsRunning { get { return state == TrainingState.Running; } }
    public bool IsPaused { get { return state == TrainingState.Paused; } }
    public bool IsFinished { get { return state == TrainingState.Finished; } }

    public TrainingState State { get { return state; } }

    public double TotalTime { get { return Timer.TotalTime; } }

    /// <summary>
    /// Running seconds so far with pauses left out, e.g. 10 s running, 5 s paused and 3 s running
    /// give 13.
    /// </summary>
    public double RunningTime { get { return Timer.ElapsedAtTotal(Timer.TotalTime); } }

    public void Start()
    {
        if (!IsPrepared)
            return;
        // Wall-clock start time, kept apart from the timer's clock.
        StartTimeUTC = DateTime.UtcNow;
        Timer.Start();
        SetState(TrainingState.Running);
    }

    public void Pause()
    {
        if (!IsRunning)
            return;
        // The pause start is stored in running seconds, the value RunningTime has just before the
        // timer stops.
        Pauses.Add(new Pause(RunningTime));
        Timer.Stop();
        SetState(TrainingState.Paused);
    }

    public void Resume()
    {
        if (!IsPaused)
            return;
        Timer.Start();
        Pause pause = Pauses[Pauses.Count - 1];
        // The pause start is mapped back to total time; with 10 s running, a pause at 10 and
        // resume at total 15, TotalAtElapsed(10) is 10 and Duration is 5.
        pause.Duration = Timer.TotalTime - Timer.TotalAtElapsed(pause.StartTime);
        SetState(TrainingState.Running);
    }

    public void Finish()
    {
        if (IsPrepared || IsFinished)
            return;
        // Stop closes an open interval (nothing when paused) and Freeze fixes TotalTime, so
        // RunningTime stops growing after the finish.
        Timer.Stop();
        Timer.Freeze();
        SetState(TrainingState.Finished);
    }

    private void SetState(TrainingState newState)
    {
        state = newState;
        if (OnStateChanged != null)
            OnStateChanged();
    }
}

/// <summary>
/// Running intervals of a training on its total time line.
/// </summary>
public class TrainingTimer
{
    private readonly Func<double> clock;
    private readonly object sync = new object();
    private readonly List<double> intervals = new List<double>(); // start/end pairs in total time, the last end open while running
    /// <summary>
    /// NaN until the first Start; total time counts from that clock reading, pauses included.
    /// </summary>
    private double startTimestamp = double.NaN;
    /// <summary>
    /// NaN until Freeze; afterwards TotalTime returns this value.
    /// </summary>
    private double frozenTotal = double.NaN;

    public TrainingTimer(Func<double> clock)
    {
        this.clock = clock;
    }

    public double TotalTime
    {
        get
        {
            lock (sync)
            {
                if (!double.IsNaN(frozenTotal))
                    return frozenTotal;
                // Before the first Start the total is 0.
                return double.IsNaN(startTimestamp) ? 0d : clock() - startTimestamp;
            }
        }
    }

    /// <summary>
    /// An odd count means the last interval is still open.
    /// </summary>
    private bool Running { get { return intervals.Count % 2 == 1; } }

    public void Start()
    {
        lock (sync)
        {
            if (double.IsNaN(startTimestamp))
                startTimestamp = clock();
            // A second Start while running adds nothing, keeping the list in pairs.
            if (!Running)
                intervals.Add(TotalTime);
        }
    }

    public void Stop()
    {
        lock (sync)
        {
            if (Running)
                intervals.Add(TotalTime);
        }
    }

    public void Freeze()
    {
        lock (sync)
        {
            frozenTotal = TotalTime;
        }
    }

    public double TotalAtTimestamp(double timestamp)
    {
        lock (sync)
        {
            return double.IsNaN(startTimestamp) ? 0d : timestamp - startTimestamp;
        }
    }

    /// <summary>
    /// Sums each interval clipped at total; intervals 0–10 and 15–20 with total 17 give 10 + 2 =
    /// 12, and intervals after total add 0.
    /// </summary>
    public double ElapsedAtTotal(double total)
    {
        lock (sync)
        {
            double elapsed = 0d;
            List<double> running = Intervals();
            for (int i = 0; i < running.Count; i += 2)
                elapsed += Math.Max(0d, Math.Min(total, running[i + 1]) - running[i]);
            return elapsed;
        }
    }

    /// <summary>
    /// Subtracts interval lengths until the rest fits; with 0–10 and 15–20, elapsed 12 leaves 2 in
    /// the second and gives 17. The last interval takes any rest even past its end, and with no
    /// intervals the input comes back unchanged.
    /// </summary>
    public double TotalAtElapsed(double elapsed)
    {
        lock (sync)
        {
            List<double> running = Intervals();
            for (int i = 0; i < running.Count; i += 2)
            {
                double length = running[i + 1] - running[i];
                if (elapsed <= length || i + 2 == running.Count)
                    return running[i] + elapsed;
                elapsed -= length;
            }
            return elapsed;
        }
    }

    /// <summary>Running intervals within [total1, total2], as start/end pairs.</summary>
    public List<double> RunningTimes(double total1, double total2)
    {
        lock (sync)
        {
            List<double> result = new List<double>();
            List<double> running = Intervals();
            for (int i = 0; i < running.Count; i += 2)
            {
                double start = Math.Max(total1, running[i]);
                double end = Math.Min(total2, running[i + 1]);
                if (end > start)
                {
                    result.Add(start);
                    result.Add(end);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Runs the caller's code under the timer's lock so several reads in it see the same intervals;
    /// C# locks are reentrant, so the query may call the timer's own methods.
    /// </summary>
    public void PerformQuery(Action query)
    {
        lock (sync)
        {
            query();
        }
    }

    private List<double> Intervals()
    {
        // Copies the list and closes an open interval at the current total, so callers get whole
        // pairs; every caller holds the lock.
        List<double> running = new List<double>(intervals);
        if (Running)
            running.Add(TotalTime);
        return running;
    }
}
