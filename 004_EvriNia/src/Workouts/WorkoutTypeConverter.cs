/*
 * Turns a dravivioWorkoutType into its localized display text for bindings. Enum values without a
 * case are returned unchanged.
 */
using System;
using System.Windows;
using alroVel.Workout;
using EvriNia.Controls.Converters;

namespace EvriNia.Workouts
{
    #region WorkoutTypeConverter
    public class WorkoutTypeConverter : EvriNia.Controls.Converters.BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws when value is not a dravivioWorkoutType, and a null value throws
            // NullReferenceException.
            var workoutType = (dravivioWorkoutType)value;
            switch (workoutType)
            {
                case dravivioWorkoutType.All: return EvriNia.Properties.Resources.txtAll;                
                case dravivioWorkoutType.Power: return Resources.txtWorkoutTypePower;
                case dravivioWorkoutType.PowerWeight: return Resources.txtWorkoutTypePowerWeight;
                case dravivioWorkoutType.FTP: return Resources.txtWorkoutTypeFTP;
                case dravivioWorkoutType.Slope: return Resources.txtWorkoutTypeSlope;                
            }
            // Unmapped values fall through and are returned as they came in.
            return value;
        }
    }
    #endregion
}
