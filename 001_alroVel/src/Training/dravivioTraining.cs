using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using alroVel.Training.Member;
using alroVel.User;
using alroVel.User.Subscription;

namespace alroVel.Training
{
    /// <summary>
    /// Holds the shared clock and lifecycle for a training session. A single 250 ms timer callback
    /// drives one of three mutually exclusive phases: warm-up, main training or cool-down. The
    /// order is warm-up before Start, main training until End, then cool-down only after finishing.
    /// Warm-up and cool-down time count only after someone has pedalled for over 3 seconds; main
    /// time counts only while not paused or finished. Subclasses react through TrainingProgress on
    /// every tick, and state changes are published through weak events.
    /// </summary>
    public abstract class dravivioTraining : dravivioEventRaiser, IDisposable
    {
        /// <summary>
        /// Baseline for the next tick's time difference. Start, the warm-up and cool-down starts,
        /// Resume and each tick reset it.
        /// </summary>
        private DateTime lastTick = DateTime.MinValue;

        public const int RECOVERY_WAT = 100;

        public event dravivioTrainingMemberAction MemberAdded { add { _MemberAdded += value; } remove { _MemberAdded -= value; } }
        public event dravivioTrainingMemberAction MemberRemoved { add { _MemberRemoved += value; } remove { _MemberRemoved -= value; } }

        public event dravivioTrainingAction TrainingTimeChanged { add { _TrainingTimeChanged += value; } remove { _TrainingTimeChanged -= value; } }
        public event dravivioTrainingAction TrainingStarted { add { _TrainingStarted += value; } remove { _TrainingStarted -= value; } }
        public event dravivioTrainingAction WarmUpStarted { add { _WarmUpStarted += value; } remove { _WarmUpStarted -= value; } }
        public event dravivioTrainingAction WarmUpFinished { add { _WarmUpFinished += value; } remove { _WarmUpFinished -= value; } }
        public event dravivioTrainingAction TrainingFinished { add { _TrainingFinished += value; } remove { _TrainingFinished -= value; } }
        public event dravivioTrainingAction TrainingPaused { add { _TrainingPaused += value; } remove { _TrainingPaused -= value; } }
        public event dravivioTrainingAction TrainingResume { add { _TrainingResume += value; } remove { _TrainingResume -= value; } }
        public event dravivioTrainingAction CoolDownStarted { add { _CoolDownStarted += value; } remove { _CoolDownStarted -= value; } }
        public event dravivioTrainingAction CoolDownFinished { add { _CoolDownFinished += value; } remove { _CoolDownFinished -= value; } }

        private dravivioWeakEvent<dravivioTrainingMemberAction> _MemberAdded;
        private dravivioWeakEvent<dravivioTrainingMemberAction> _MemberRemoved;

        private dravivioWeakEvent<dravivioTrainingAction> _TrainingTimeChanged;
        private dravivioWeakEvent<dravivioTrainingAction> _TrainingStarted;
        private dravivioWeakEvent<dravivioTrainingAction> _WarmUpStarted;
        private dravivioWeakEvent<dravivioTrainingAction> _WarmUpFinished;
        private dravivioWeakEvent<dravivioTrainingAction> _TrainingFinished;
        private dravivioWeakEvent<dravivioTrainingAction> _TrainingPaused;
        private dravivioWeakEvent<dravivioTrainingAction> _TrainingResume;
        private dravivioWeakEvent<dravivioTrainingAction> _CoolDownStarted;
        private dravivioWeakEvent<dravivioTrainingAction> _CoolDownFinished;

        /// <summary>
        /// This collection's ItemAdded and ItemRemoved are wired in the constructor to raise
        /// MemberAdded and MemberRemoved.
        /// </summary>
        protected dravivioCollectionNotificator<dravivioITrainingMember> members = new dravivioCollectionNotificator<dravivioITrainingMember>();

        private Timer trainingTimer = null;
        private Timer warmpUpTimer = null;
        private Timer coolDownTimer = null;
        protected double elapsedTime = 0;
        protected double elapsedWarmup = 0;
        protected double elapsedCoolDown = 0;
        protected int warmUpResistance = 0;
        protected int coolDownResistance = 0;
        protected bool paused = false;
        protected bool finished = false;

        /// <summary>
        /// Warm-up and cool-down time only starts counting after pedalingStartGap, summed over
        /// consecutive pedalling ticks, exceeds 3 seconds.
        /// </summary>
        private bool pedalingStartConfirmed = false;
        private double pedalingStartGap = 0;

        private dravivioUser _creator;
        /// <summary>
        /// The lock is re-entrant on one thread, so this flag is what makes a tick entered again
        /// from inside a tick return straight away.
        /// </summary>
        private bool timerRecursiveLock = false;

        public dravivioTraining() 
        {
            HotCalibrationInProgress = false;

            members.ItemAdded += new EventHandler(members_ItemAdded);
            members.ItemRemoved += new EventHandler(members_ItemRemoved);
        }

        /// <summary>
        /// Null is rejected and setting the same user does nothing. A new creator sets
        /// HasAdvancedPedalDataAccess from whether the subscription or its trial is a valid
        /// premium.
        /// </summary>
        public dravivioUser Creator 
        {
            get
            {
                return _creator;
            }
            set
            {
                Preconditions.CheckArgumentNotNull(value);
                if (_creator == value)
                {
                    return;
                }

                _creator = value;

                dravivioUserSubscription subscription = Creator.Subscription;
                this.HasAdvancedPedalDataAccess = subscription.IsValidPremium || subscription.Trial.IsValidPremium;
            }
        }

        public bool HotCalibrationInProgress { get; set; }
        public bool HotCalibrationFinished { get; set; }

        public bool WarmUpActive { get { return warmpUpTimer != null; } }
        public bool CoolDownActive { get { return coolDownTimer != null; } }

        /// <summary>
        /// Returns false once finished or already running. Any active warm-up is ended first,
        /// raising WarmUpFinished. The timer fires at once and then every 250 ms.
        /// </summary>
        public virtual bool Start()
        {
            lock (this)
            {
                if (finished)
                {
                    return false;
                }
                else if (trainingTimer != null)
                {
                    return false;
                }
                else
                {                   
                    EndWarmUp();

                    lastTick = DateTime.Now;

                    trainingTimer = new Timer(new TimerCallback(TrainingTimerTick), null, 0, 250);
                    CallEvent(_TrainingStarted, this);

                    return true;
                }
            }
        }

        /// <summary>
        /// Cool-down is allowed only after the training has finished, once End has cleared the main
        /// timer, and while no other phase timer exists. The pedalling confirmation restarts from
        /// zero.
        /// </summary>
        public virtual bool StartCoolDown()
        {
            lock (this)
            {
                if (!finished)
                {
                    return false;
                }
                else if (trainingTimer != null)
                {
                    return false;
                }
                else if (warmpUpTimer != null)
                {
                    return false;
                }
                else if (coolDownTimer != null)
                {
                    return false;
                }
                else
                {
                    lastTick = DateTime.Now;

                    pedalingStartGap = 0;
                    pedalingStartConfirmed = false;

                    coolDownTimer = new Timer(new TimerCallback(TrainingTimerTick), null, 0, 250);
                    CallEvent(_CoolDownStarted, this);

                    return true;
                }
            }
        }

        /// <summary>
        /// Warm-up can only start before the main training and while no phase timer exists.
        /// </summary>
        public virtual bool StartWarmpUp()
        {
            lock (this)
            {
                if (finished)
                {
                    return false;
                }
                else if (trainingTimer != null)
                {
                    return false;
                }
                else if (warmpUpTimer != null)
                {
                    return false;
                }
                else if (coolDownTimer != null)
                {
                    return false;
                }
                else
                {
                    lastTick = DateTime.Now;

                    pedalingStartConfirmed = false;
                    pedalingStartGap = 0;

                    warmpUpTimer = new Timer(new TimerCallback(TrainingTimerTick), null, 0, 250);
                    CallEvent(_WarmUpStarted, this);

                    return true;
                }
            }
        }

        public virtual dravivioTrainingType TrainingType
        {
            get { return dravivioTrainingType.Unspecify; }
        }

        public int WarmpUpResistance
        {
            get { return warmUpResistance; }
            set { warmUpResistance = value; }
        }

        public int CoolDownResistance
        {
            get { return coolDownResistance; }
            set { coolDownResistance = value; }
        }

        /// <summary>
        /// Called on every accepted tick in every phase, including while paused, with the seconds
        /// since the last tick.
        /// </summary>
        protected virtual void TrainingProgress(double elapsedTimeDiff)
        {
        }

        /// <summary>
        /// Returns false when the member was not present, and no event is raised in that case.
        /// </summary>
        public virtual bool RemoveMemeber(dravivioTrainingMember memberToRemove)
        {
            if (!members.Remove(memberToRemove))
            {
                return false;
            }

            CallEvent(_MemberRemoved, memberToRemove);
            return true;
        }

        /// <summary>
        /// Duplicates are not added, and false is returned for them.
        /// </summary>
        public virtual bool AddMember(dravivioTrainingMember member)
        {
            return members.AddIfNotContains(member);
        }

        public dravivioITrainingMember[] Members 
        {
            get { return members.ToArray(); }
        }

        public dravivioTrainingLocalUser[] LocalMembers
        {
            get { return (from m in members where m is dravivioTrainingLocalUser select m as dravivioTrainingLocalUser).ToArray(); }
        }

        /// <summary>
        /// Only local users are checked, and one pedalling user is enough.
        /// </summary>
        private bool IsPedalingSomeone
        {
            get
            {
                return (from m in members where m is dravivioTrainingLocalUser select m as dravivioTrainingLocalUser).Any(m => m.IsPedaling);
            }
        }

        /// <summary>
        /// Runs on timer threads under lock(this). All three timers use this callback, and the
        /// first non-null phase timer chooses which counter advances.
        /// </summary>
        private void TrainingTimerTick(object state)
        {
            lock(this)
            {
                if (timerRecursiveLock) return;
                timerRecursiveLock = true;

                var diff = DateTime.Now.Subtract(lastTick).TotalSeconds;
                
                // Differences that are negative or over 5 s, as after a clock change or a stall,
                // are discarded. The baseline is reset without advancing any counter or calling
                // TrainingProgress.
                if(diff < 0 || diff > 5)
                {
                    lastTick = DateTime.Now;
                    timerRecursiveLock = false;
                    return;
                }

                if (warmpUpTimer != null)
                {
                    if (pedalingStartConfirmed)
                    {
                        elapsedWarmup += diff;
                    }
                    else if (IsPedalingSomeone)
                    {
                        // Ticks with pedalling add to the gap, and any tick without pedalling
                        // resets it. At 0.25 s per tick, roughly 13 consecutive pedalling ticks
                        // pass the 3 s threshold.
                        pedalingStartGap += diff;
                        if (pedalingStartGap > 3.0) { pedalingStartConfirmed = true; }
                    }
                    else
                    {
                        pedalingStartGap = 0;
                    }
                }
                else if (coolDownTimer != null)
                {
                    if (pedalingStartConfirmed)
                    {
                        elapsedCoolDown += diff;
                    }
                    else if (IsPedalingSomeone)
                    {
                        pedalingStartGap += diff;
                        if (pedalingStartGap > 3.0) { pedalingStartConfirmed = true; }
                    }
                    else
                    {
                        pedalingStartGap = 0;
                    }
                }
                else if (!finished && !paused)
                {
                    elapsedTime += diff;
                }

                TrainingProgress(diff);

                lastTick = DateTime.Now;

                CallEvent(_TrainingTimeChanged, this);

                timerRecursiveLock = false;
            }
        }

        /// <summary>
        /// Resuming needs a paused, started, unfinished training. lastTick is reset so the first
        /// tick after resuming measures from now.
        /// </summary>
        public virtual bool Resume()
        {
            if (!(paused && IsStarted && !finished))
            {
                return false;
            }

            lastTick = DateTime.Now;
            paused = false;

            CallEvent(_TrainingResume, this);

            return true;
        }

        /// <summary>
        /// Only the flag changes; the timer keeps running, and ticks skip elapsedTime.
        /// </summary>
        public virtual bool Pause()
        {
            if (paused || !IsStarted || finished)
            {
                return false;
            }

            paused = true;

            CallEvent(_TrainingPaused, this);

            return true;
        }

        public double ElapsedWarmUpTime { get { return elapsedWarmup; } }
        public double ElapsedCoolDown { get { return elapsedCoolDown; } }
        public double ElapsedTime { get { return elapsedTime; } }

        /// <summary>
        /// Returns the counter of whichever phase timer is active, checking warm-up first, then
        /// cool-down, then main time.
        /// </summary>
        public double ElapsedAnyTime 
        { 
            get 
            {
                if (WarmUpActive) 
                {
                    return ElapsedWarmUpTime;
                }
                else if (CoolDownActive) 
                {
                    return ElapsedCoolDown;
                }
                else
                {
                    return ElapsedTime;
                }
            } 
        }

        /// <summary>
        /// An active cool-down or warm-up is ended first and true is returned, leaving the main
        /// training untouched. A later call is needed to finish a running training. Finishing
        /// disposes the main timer, which also makes IsStarted false.
        /// </summary>
        public virtual bool End()
        {
            if (EndCoolDown()) return true;
            if (EndWarmUp()) return true;
            
            if (!IsStarted || finished)
            {
                return false;
            }

            if (trainingTimer != null)
            {
                trainingTimer.Dispose();
                trainingTimer = null;
            }

            finished = true;
            CallEvent(_TrainingFinished, this);

            return true;
        }

        /// <summary>
        /// IsStarted follows the main timer, so it is false both before Start and after End.
        /// </summary>
        public bool IsStarted { get { return trainingTimer != null; } }
        public bool IsPaused { get { return IsStarted && paused && !finished; } }
        public bool IsFinished { get { return finished; } }
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// The cancelled flag is set even when End only closes a warm-up or cool-down, or does
        /// nothing.
        /// </summary>
        public void Cancel()
        {
            IsCancelled = true;
            End();
        }

        private void members_ItemRemoved(object sender, EventArgs e)
        {
            CallEvent(_MemberRemoved, sender);
        }

        private void members_ItemAdded(object sender, EventArgs e)
        {
            CallEvent(_MemberAdded, sender);
        }

        /// <summary>
        /// All timers and members are disposed without raising any finish events.
        /// </summary>
        public void Dispose()
        {
            if (coolDownTimer != null)
            {
                coolDownTimer.Dispose();
                coolDownTimer = null;
            }

            if (warmpUpTimer != null)
            {
                warmpUpTimer.Dispose();
                warmpUpTimer = null;
            }

            if (trainingTimer != null)
            {
                trainingTimer.Dispose();
                trainingTimer = null;
            }

            foreach (var m in members)
            {
                m.Dispose();
            }
        }

        public bool HasAdvancedPedalDataAccess { get; private set; }

        /// <summary>
        /// Only local users take part; other member types are skipped.
        /// </summary>
        public void ImportRunningActivity()
        {
            foreach (var m in this.LocalMembers)
            {
                m.ImportRunningActivity();
            }
        }

        public void DeleteRunningActivity()
        {
            foreach (var m in this.LocalMembers)
            {
                m.DeleteRunningActivity();
            }
        }

        /// <summary>
        /// Returns false when no warm-up is active, so End and Start can call it without checking
        /// first. Otherwise it disposes the timer and raises WarmUpFinished.
        /// </summary>
        private bool EndWarmUp()
        {
            if (warmpUpTimer == null)
            {
                return false;
            }

            warmpUpTimer.Dispose();
            warmpUpTimer = null;

            CallEvent(_WarmUpFinished, this);
            return true;
        }

        /// <summary>
        /// Mirrors EndWarmUp for cool-down, and End calls it first.
        /// </summary>
        private bool EndCoolDown()
        {
            if (coolDownTimer == null)
            {
                return false;
            }

            coolDownTimer.Dispose();
            coolDownTimer = null;

            CallEvent(_CoolDownFinished, this);
            return true;
        }
    }
}
