/*
 * Runs a structured workout on top of the base training clock. Each tick moves through the
 * workout's segments by accumulated duration, fires timed on-screen instructions, and keeps a
 * media position that can jump when a segment is skipped or starts at a set MediaTime. The
 * constructor works on an XML round-trip copy of the workout, because SkipSegment edits segment
 * durations. The skip fields (lastSkipTime, lastSkipMediaTime, totalSkipTime) together define
 * MediaTime and shift instruction times after skips.
 */
using System;
using System.Linq;
using alroVel.IO;
using alroVel.Training.Member;
using alroVel.Workout;

namespace alroVel.Training.Workout
{
    public class dravivioTrainingWorkout : dravivioTraining
    {
        private dravivioWorkout workout;
        private dravivioWorkoutSegment currentSegment;
        private double currentSegmentEndTime;

        public event GenericValueAction<double> SkipMediaTime { add { _SkipMediaTime += value; } remove { _SkipMediaTime -= value; } }
        public event GenericValueAction<dravivioWorkoutInstruction> ShowInstruction { add { _ShowInstruction += value; } remove { _ShowInstruction -= value; } }

        private dravivioWeakEvent<GenericValueAction<double>> _SkipMediaTime;
        private dravivioWeakEvent<GenericValueAction<dravivioWorkoutInstruction>> _ShowInstruction;
        
        private double lastSkipTime = 0;
        private double lastSkipMediaTime = 0;
        private double totalSkipTime = 0;
        private dravivioWorkoutInstruction[] sortedInstruction;

        private int lastInstructionIndex;
        
        /// <summary>
        /// A null workout returns early and leaves the object uninitialised. The XML round trip
        /// gives a separate copy, so durations shortened by SkipSegment do not change the caller's
        /// workout.
        /// </summary>
        public dravivioTrainingWorkout(dravivioWorkout workout) 
        {
            if (workout == null) { return; }
            var clonedWorkout = dravivioIOUtils.LoadXmlFromString<dravivioWorkout>(dravivioIOUtils.SaveXmlToString(workout));
            InitializeFromWorkout(clonedWorkout);
        }

        protected void InitializeFromWorkout(dravivioWorkout workout)
        { 
            this.workout = workout;
            // Instructions are sorted by start time so lastInstructionIndex can only move forward.
            // Segments[0] is read directly, so the workout needs at least one segment.
            this.sortedInstruction = this.workout.Instructions.OrderBy(obj => obj.TimeFromStart).ToArray();
            this.lastInstructionIndex = 0;
            ChangeSegment(workout.Segments[0]);
        }

        /// <summary>
        /// Any member that is not a dravivioTrainingWorkoutLocalUser throws instead of returning
        /// false.
        /// </summary>
        public override bool AddMember(dravivioTrainingMember member)
        {
            if (!(member is dravivioTrainingWorkoutLocalUser))
            {
                throw new InvalidOperationException("workout ride member has to be dravivioTrainingWorkoutLocalUser class");
            }
            return base.AddMember(member);
        }

        public delegate void SegmentSkipped();
        public event SegmentSkipped OnSegmentSkipped;

        /// <summary>
        /// Cuts the current segment short at the current elapsed time. Its Duration shrinks by the
        /// time still left, media time jumps forward by that amount, and the skipped time is added
        /// to totalSkipTime so later instructions come earlier. For example, a segment ending at
        /// 300 with 120 elapsed gives overTime 180. The duration drops by 180 and the end becomes
        /// 120, so the next tick moves to the next segment.
        /// </summary>
        public virtual void SkipSegment()
        {
            if (finished || !IsStarted || IsPaused) { return; }

            float overTime = (float)(currentSegmentEndTime - ElapsedTime);
            CurrentSegment.Duration -= overTime;

            currentSegmentEndTime = ElapsedTime;
            // This equals the current MediaTime plus overTime. For example, media 120 + 180 moves
            // playback to 300.
            lastSkipMediaTime += (ElapsedTime - lastSkipTime + overTime);
            lastSkipTime = ElapsedTime;
            totalSkipTime += overTime;

            // Instructions whose shifted start time is now in the past are passed over without
            // being shown.
            while (lastInstructionIndex < sortedInstruction.Length)
            {
                if (sortedInstruction[lastInstructionIndex].TimeFromStart - totalSkipTime < ElapsedTime)
                {
                    ++lastInstructionIndex;
                }
                else
                {
                    break;
                }
            }

            CallEvent(_SkipMediaTime, lastSkipMediaTime);
            OnSegmentSkipped?.Invoke();
        }

        /// <summary>
        /// When a start-time media position already exists (for example, from the first segment's
        /// MediaTime set in the constructor), it is raised again after starting so playback seeks
        /// to it.
        /// </summary>
        public override bool Start()
        {
            bool ret = base.Start();
            
            if (ret && MediaTime > 0)
            {
                CallEvent(_SkipMediaTime, MediaTime);    
            }
            return ret;
        }

        public double MediaTime 
        {
            // The position is the last jump target plus the time elapsed since that jump. For
            // example, a jump to 300 at elapsed 120, read at elapsed 150, gives 330.
            get { return lastSkipMediaTime + ElapsedTime - lastSkipTime; }
        }

        /// <summary>
        /// The end time adds this segment's duration to the previous end, so segment ends form a
        /// running total. A positive MediaTime sets a new jump target and raises SkipMediaTime
        /// immediately.
        /// </summary>
        private void ChangeSegment(dravivioWorkoutSegment s)
        {
            currentSegment = s;
            currentSegmentEndTime += currentSegment.Duration;

            if (s.MediaTime > 0)
            {
                lastSkipMediaTime = s.MediaTime;
                lastSkipTime = ElapsedTime;

                CallEvent(_SkipMediaTime, lastSkipMediaTime);
            }
        }

        protected override void TrainingProgress(double elapsedTimeDiff)
        {
            base.TrainingProgress(elapsedTimeDiff);

            // At most one segment boundary is crossed per tick. After the last segment, End
            // finishes the training.
            if (!finished && elapsedTime > currentSegmentEndTime)
            {
                int i = workout.Segments.IndexOf(currentSegment);
                if (i == workout.Segments.Count - 1)
                {
                    End();
                }
                else
                {
                    i += 1;
                    ChangeSegment(workout.Segments[i]);
                }
            }

            // At most one instruction is handled per tick. If its show window has already passed
            // by the time it is reached, it is consumed without being raised.
            if (lastInstructionIndex < sortedInstruction.Length)
            {
                if (sortedInstruction[lastInstructionIndex].TimeFromStart - totalSkipTime < ElapsedTime)
                {
                    if ((sortedInstruction[lastInstructionIndex].TimeFromStart
                        - totalSkipTime 
                        + sortedInstruction[lastInstructionIndex].ShowTimeDuration) 
                        > ElapsedTime)
                    {
                        CallEvent(_ShowInstruction, sortedInstruction[lastInstructionIndex]);
                    }
                    ++lastInstructionIndex;
                }
            }
        }

        public dravivioWorkout Workout
        {
            get { return workout; }
        }

        public dravivioWorkoutSegment CurrentSegment { get { return currentSegment; } }
        public double CurrentSegmentEndTime { get { return currentSegmentEndTime; } }

        public override dravivioTrainingType TrainingType
        {
            get
            {
                return dravivioTrainingType.Workout;
            }
        }
    }
}
