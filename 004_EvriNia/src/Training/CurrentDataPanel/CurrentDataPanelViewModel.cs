/*
 * Turns a rider's live values and the ride's clock into the panel's sub-models. Each value change
 * is routed by its attribute to power, cadence, heart rate, distance or work. Each change of the
 * ride time updates the elapsed time and, from the running activity, the max and average values,
 * IF, TSS and the lap durations. Both handlers are subscribed in the constructor.
 */
using System;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Training;
using alroVel.Training.Member;

namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// The live data panel of a ride: the rider's power, cadence, heart rate, distance and work, the ride's time,
    /// its laps and the bike's gear, as the ride goes.
    /// </summary>
    public class CurrentDataPanelViewModel : PropertyChangedBase
    {
        private readonly dravivioTrainingLocalUser member;
        private readonly dravivioTraining training;

        public CurrentDataPanelViewModel(dravivioTrainingLocalUser member, dravivioTraining training)
        {
            this.member = member;
            this.training = training;

            // The gears take the bike's gear set and are shown only when the trainer supports
            // gearing.
            Gears.SetData(member.User.Bike.Gears);
            Gears.Visible = member.User.DeviceManager.Trainer.SupportGearing;

            member.ValueChanged += Member_ValueChanged;
            training.TrainingTimeChanged += Training_TrainingTimeChanged;
        }

        public CurrentPowerViewModel Power { get; } = new CurrentPowerViewModel();

        public CurrentCadenceViewModel Cadence { get; } = new CurrentCadenceViewModel();

        public CurrentHeartRateViewModel HeartRate { get; } = new CurrentHeartRateViewModel();

        public CurrentDistanceWorkViewModel DistanceWork { get; } = new CurrentDistanceWorkViewModel();

        public CurrentRideTimeViewModel RideTime { get; } = new CurrentRideTimeViewModel();

        public CurrentPreviousLapViewModel Lap { get; } = new CurrentPreviousLapViewModel();

        public CurrentGearsViewModel Gears { get; } = new CurrentGearsViewModel();

        private void Member_ValueChanged(dravivioITrainingMember sender, dravivioAttributeValue value)
        {
            double payload = value.GetValidValue();
            switch (value.Attribute)
            {
                case dravivioAttribute.Power:
                    Power.SetCurentValue(payload);
                    Power.Zone.Update(member.GetCurrentZone(value));
                    // The percent of FTP comes only from a valid reading with a positive FTP,
                    // which also rules out division by zero; for example, 250 W at an FTP of 200
                    // gives 125. In any other case the earlier percent stays.
                    if (value.IsValid && member.User.FTP > 0)
                        Power.FTP = value.Value / member.User.FTP * 100;
                    break;
                case dravivioAttribute.Cadence:
                    Cadence.SetCurentValue(payload);
                    break;
                case dravivioAttribute.HeartRate:
                    HeartRate.SetCurentValue(payload);
                    HeartRate.Zone.Update(member.GetCurrentZone(value));
                    break;
                case dravivioAttribute.Distance:
                    // For example, 12500 m shows as 12.5 km.
                    DistanceWork.Distance = payload / 1000.0; // m -> km
                    break;
                case dravivioAttribute.Work:
                    DistanceWork.Work = payload;
                    break;
            }
        }

        private void Training_TrainingTimeChanged(dravivioTraining sender)
        {
            // ElapsedTime is in seconds; for example, 3725 shows as 1:02:05.
            RideTime.Current = TimeSpan.FromSeconds(training.ElapsedTime);
            dravivioActivity activity = member.RunningActivity;
            // Without a running activity only the ride time changes; the max and average values
            // and the laps keep their last values.
            if (activity == null)
                return;

            Power.Max = activity.GetMaxValue(dravivioAttribute.Power);
            Power.Avg = activity.GetAverageValue(dravivioAttribute.Power);
            Cadence.Max = activity.GetMaxValue(dravivioAttribute.Cadence);
            Cadence.Avg = activity.GetAverageValue(dravivioAttribute.Cadence);
            HeartRate.Max = activity.GetMaxValue(dravivioAttribute.HeartRate);
            HeartRate.Avg = activity.GetAverageValue(dravivioAttribute.HeartRate);
            // When the activity has no statistics, IF and TSS show as 0.
            RideTime.IF = activity.Statistic?.IF ?? 0;
            RideTime.TSS = activity.Statistic?.TSS ?? 0;

            dravivioActivityLap current = member.CurrentLap;
            dravivioActivityLap previous = member.PreviousLap;
            // A lap's length is its end minus its start, in seconds; a missing lap shows as zero.
            Lap.Current = current == null ? TimeSpan.Zero : TimeSpan.FromSeconds(current.EndTime - current.StartTime);
            Lap.Previous = previous == null ? TimeSpan.Zero : TimeSpan.FromSeconds(previous.EndTime - previous.StartTime);
        }
    }
}
