/*
 * Wraps one career task for display and for acting on it. The display properties map the task type
 * to an icon resource, a localized name and a description, and Progress shows counts only for
 * unfinished multi-step tasks. Open dispatches on the same type. Some types publish a main
 * navigation message through the event aggregator, while route and workout tasks pass the task's
 * Value, used as an id, to a pretraining starter. Ascend descriptions have their metre value
 * converted to the user's unit system before they are shown.
 */
using Caliburn.Micro;
using alroVel.User;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using EvriNia.Challenges;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.OnlineRaces;
using EvriNia.OtherRides;
using EvriNia.Routes.PreTraining;
using EvriNia.Workouts;

namespace EvriNia.User
{

    public class CareerTaskViewModel
    {

        /// <summary>
        /// The wrapped task is set once in the constructor and read by every property.
        /// </summary>
        private dravivioUserCareerTask _task;

        /// <summary>
        /// A starter is created each time a route or workout task is opened and kept in one of
        /// these fields, replacing any earlier one.
        /// </summary>
        private PretrainingRouteStarter _routeStarter;
        private PretrainingWorkoutStarter _workoutStarter;

        private readonly dravivioUser.dravivioUserUnitSystem _unitSystem;
        private readonly IEventAggregator _messenger;

        public CareerTaskViewModel(dravivioUserCareerTask task, dravivioUser.dravivioUserUnitSystem unitSystem, IEventAggregator messenger)
        {
            _task = task;
            _messenger = messenger;
            _unitSystem = unitSystem;
        }

        public dravivioUserCareerTask Task
        {
            get { return _task; }
        }

        /// <summary>
        /// Looks up the geometry using the resource key chosen in TypeToIconName.
        /// </summary>
        public PathGeometry TypeIconData
        {
            get { return UIHelper.GetResource<PathGeometry>(TypeToIconName()); }
        }

        public string Name
        {
            get { return TypeToName(); }
        }

        public string Description
        {
            get { return TypeDescription(); }
        }

        /// <summary>
        /// Returns null to hide the counter for single tasks and for finished ones; otherwise, with
        /// UserValue 3 and Value 5, it gives "3 / 5".
        /// </summary>
        public string Progress
        {
            get
            {
                if (!_task.IsMultiTask || _task.IsFinished)
                    return null;

                return _task.UserValue + " / " + _task.Value;
            }
        }

        /// <summary>
        /// Types without a case here, such as ASCEND and PERFORMANCE_MODEL, do nothing when opened.
        /// </summary>
        public void Open()
        {
            switch (_task.Type)
            {
                case dravivioUserCareerTaskType.FTP_TEST:
                    ShowFtpTest();
                    break;
                case dravivioUserCareerTaskType.ROUTE:
                    ShowRoutePretraining(_task.Value);
                    break;
                case dravivioUserCareerTaskType.WORKOUT:
                    ShowWorkoutPretraining(_task.Value);
                    break;
                case dravivioUserCareerTaskType.CHALLENGE:
                case dravivioUserCareerTaskType.FORMULA_1:
                    ShowChallenges();
                    break;
                case dravivioUserCareerTaskType.ELITERACE:
                case dravivioUserCareerTaskType.TURBOLEAGUE:
                    ShowOnlineRaces();
                    break;
            }
        }

        /// <summary>
        /// Every type gets a key, and unlisted types fall back to the same star icon as
        /// PERFORMANCE_MODEL.
        /// </summary>
        private string TypeToIconName()
        {
            switch (_task.Type)
            {
                case dravivioUserCareerTaskType.FTP_TEST:
                    return "vt_ftp";
                case dravivioUserCareerTaskType.ROUTE:
                    return "vt_terrain";
                case dravivioUserCareerTaskType.WORKOUT:
                    return "vt_chart";
                case dravivioUserCareerTaskType.FORMULA_1:
                case dravivioUserCareerTaskType.CHALLENGE:
                    return "materialdesign_shield";
                case dravivioUserCareerTaskType.ELITERACE:
                case dravivioUserCareerTaskType.TURBOLEAGUE:
                    return "materialdesign_earth";
                case dravivioUserCareerTaskType.ASCEND:
                    return "vt_ascend";
                case dravivioUserCareerTaskType.PERFORMANCE_MODEL:
                    return "materialdesign_star";
                default:
                    return "materialdesign_star";
            }
        }

        /// <summary>
        /// Returns null for ASCEND, PERFORMANCE_MODEL and any other unlisted type, so those tasks
        /// show no name.
        /// </summary>
        private string TypeToName()
        {
            switch (_task.Type)
            {
                case dravivioUserCareerTaskType.FTP_TEST:
                    return Resources.txtTaskFTP_Test;
                case dravivioUserCareerTaskType.ROUTE:
                    return Resources.txtTaskRoute;
                case dravivioUserCareerTaskType.WORKOUT:
                    return Resources.txtTaskWorkout;
                case dravivioUserCareerTaskType.CHALLENGE:
                case dravivioUserCareerTaskType.FORMULA_1:
                    return Resources.txtTaskChallenge;
                case dravivioUserCareerTaskType.ELITERACE:
                case dravivioUserCareerTaskType.TURBOLEAGUE:
                    return Resources.txtTaskOnlineRace;
                default:
                    return null;
            }
        }

        private string TypeDescription()
        {
            var type = _task.Type;
            // Only ASCEND descriptions carry a placeholder to fill; other types use the stored
            // text as it is.
            if (type == dravivioUserCareerTaskType.ASCEND)
                return AscendDescription();

            return _task.Description;
        }

        private static readonly Regex VALUE_PLACEHOLDER = new Regex(@"@@value\b");

        private string AscendDescription()
        {
            // Replace the value placeholder
            var description = _task.Description;
            var value = _task.Value;
            // Value is taken as metres, converted, then rounded up so the shown figure is never
            // below the converted one; a result of 3280.2 becomes 3281.
            value = (int)Math.Ceiling(UnitHelper.ConvertUnitFromMetric(UnitHelper.Quantity.LengthM, value, _unitSystem));
            // A null description is returned as null without substitution; otherwise every
            // placeholder becomes the number followed by the unit symbol.
            if (description != null)
                description = VALUE_PLACEHOLDER.Replace(description, $"{value}{UnitHelper.GetUnitSymbol(UnitHelper.Quantity.LengthM, _unitSystem)}");

            return description;
        }

        private void ShowFtpTest()
        {
            MainNavigate(new FtpTestView());
        }

        private void ShowChallenges()
        {
            MainNavigate(new ChallengesView());
        }

        private void ShowRoutePretraining(int id)
        {
            _routeStarter = new PretrainingRouteStarter();
            _routeStarter.Start(id);
        }

        private void ShowWorkoutPretraining(int id)
        {
            _workoutStarter = new PretrainingWorkoutStarter();
            _workoutStarter.Start(id);
        }

        private void ShowOnlineRaces()
        {
            MainNavigate(new OnlineRacesView());
        }

        /// <summary>
        /// Hands the new view to whatever handles MainNavigateMessage, with the message delivered
        /// on the UI thread.
        /// </summary>
        private void MainNavigate(FrameworkElement content)
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(content));
        }

    }
}
