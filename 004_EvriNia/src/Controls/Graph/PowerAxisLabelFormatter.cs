using System;
using alroVel.Workout;
using alroVel.User;
using EvriNia.Helper;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// formatter to display powers as FTP percents and vice versa. depends from the workout type.
    /// </summary>
    public class PowerAxisLabelFormatter
    {
        #region Fields
        private readonly GraphView _view;
        private readonly dravivioWorkoutType _workoutType;
        private readonly dravivioUser.dravivioUserUnitSystem _userUnitSystem;
        private readonly float _userWeight;
        private readonly float _userFTP;
        #endregion

        #region Initialization
        public PowerAxisLabelFormatter(dravivioWorkoutType workoutType, dravivioUser.dravivioUserUnitSystem userUnitSystem, GraphView view, float userWeight, float userFTP)
        {
            // Each workout type checks only its own requirement, and Free checks nothing. Only the
            // out-of-range failures are turned into null by TryCreate.
            switch (workoutType)
            {
                case dravivioWorkoutType.Free:
                    break;
                case dravivioWorkoutType.Power:
                    if (userWeight <= 0f)
                        throw new ArgumentOutOfRangeException("userWeight");
                    break;
                case dravivioWorkoutType.FTP:
                    if (userFTP <= 0f)
                        throw new ArgumentOutOfRangeException("userFTP");
                    break;
                case dravivioWorkoutType.Slope:
                    if (view == null)
                        throw new ArgumentNullException("view");
                    break;
                default:
                    // Unknown types throw NotImplementedException. TryCreate does not catch this,
                    // so it reaches the caller.
                    throw new NotImplementedException(workoutType.ToString());
            }

            _workoutType = workoutType;
            _userUnitSystem = userUnitSystem;

            _view = view;
            _userWeight = userWeight;
            _userFTP = userFTP;
        }

        /// <summary>
        /// tries to create a formatter, but can fall if the current workout mode does not support the formatter (example if the user FTP set to 0).
        /// </summary>
        /// <param name="workoutType">curren workout type</param>
        /// <param name="view">graph veiw for more complicated formatting</param>
        /// <param name="user">the current user</param>
        /// <returns>power formatter if the all way is clear, otherwise NULL</returns>
        public static PowerAxisLabelFormatter TryCreate(dravivioWorkoutType workoutType, GraphView view, dravivioUser user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            try
            {
                // Only a non-positive weight (Power) or FTP (FTP) yields null. A null view for
                // Slope throws ArgumentNullException, which is not an ArgumentOutOfRangeException,
                // so it propagates.
                return new PowerAxisLabelFormatter(workoutType, user.UnitSystem, view, user.Weight, user.FTP);
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
        #endregion

        #region Methods
        public string Format(double power)
        {
            switch (_workoutType)
            {
                case dravivioWorkoutType.Free:
                case dravivioWorkoutType.FTP:
                    {
                        // add to the original power its representation as the power the percent of the FTP
                        var powerFTP = power / _userFTP * 100.0d;
                        // The output is two lines, watts then percent of FTP. For example, 200
                        // with FTP 250 gives "200\r\n80%".
                        return string.Format("{0:0}\r\n{1:0}%", power, powerFTP);
                    }
                case dravivioWorkoutType.Slope:
                    {
                        // by power calculate the slope
                        var powerY = _view.MainGraphPowerAxis.InternalAxis.Transform(power);
                        var slope = _view.MainGraphSlopeAxis.InternalAxis.InverseTransform(powerY);
                        return string.Format("{0:0}\r\n{1:0.0}%", power, slope);
                    }
                case dravivioWorkoutType.Power:
                    {
                        // add the power by weight
                        var powerType =
                            UnitHelper.ConvertUnit(UnitHelper.Quantity.Weight, _userWeight,
                                dravivioUser.dravivioUserUnitSystem.Metric, _userUnitSystem);
                        // Weight is stored in metric and converted to the user's unit system
                        // first, so the quotient matches the unit symbol in the label. For
                        // example, 200 W at weight 80 gives 2.5.
                        var powerWeight = power / powerType;
                        var sufix = UnitHelper.GetUnitSymbol(UnitHelper.Quantity.Weight, _userUnitSystem);
                        return string.Format("{0:0}\r\n{1:0.0} W/{2}", power, powerWeight, sufix);
                    }
                default:
                    throw new NotImplementedException(_workoutType.ToString());
            }
        }
        #endregion
    }
}
