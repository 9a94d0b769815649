/*
 * Collects the FTP test options and starts the test when a StartFTPTestMessage arrives. The
 * handler runs the pretraining check and then the trainer check, stopping silently if either
 * fails. It then builds the FTP test training, registers it with the application backend, adds the
 * local user as a member and opens a training window bound to that member.
 */
using System;
using System.Reflection;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Training;
using alroVel.Training.FTPTest;
using alroVel.User;
using log4net;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.OtherRides.Training;
using EvriNia.Workouts.Training;
using EvriNia.Training;

namespace EvriNia.OtherRides
{
    public class FtpTestViewModel : PretrainingViewModelBase, IHandle<StartFTPTestMessage>
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private bool _useCustomFTP;
        /// <summary>
        /// Seeded from the user's FTP in the constructor, so later changes to the user's FTP do not
        /// update it.
        /// </summary>
        private int _customFTP;

        /// <summary>
        /// Both durations are in minutes and are converted with TimeSpan.FromMinutes when the test
        /// starts, so 10 gives a ten-minute phase.
        /// </summary>
        private double _warmUpDuration = 10;
        private double _coolDownDuration = 10;

        public FtpTestViewModel()
        {
            _customFTP = _user.FTP;
        }

        public dravivioUser User => _user;

        public bool UseCustomFTP
        {
            get { return _useCustomFTP; }
            set
            {
                if (_useCustomFTP != value)
                {
                    _useCustomFTP = value;
                    NotifyOfPropertyChange(() => UseCustomFTP);
                }
            }
        }

        public int CustomFTP
        {
            get { return _customFTP; }
            set
            {
                if (_customFTP != value)
                {
                    // The value is validated against the 50 to 500 range before it is stored.
                    Validations.CheckMinMax(value, 50, 500);
                    _customFTP = value;
                    NotifyOfPropertyChange(() => CustomFTP);
                }
            }
        }

        public double WarmUpDuration
        {
            get { return _warmUpDuration; }
            set
            {
                if (_warmUpDuration != value)
                {
                    _warmUpDuration = value;
                    NotifyOfPropertyChange(() => WarmUpDuration);
                }
            }
        }

        public double CoolDownDuration
        {
            get { return _coolDownDuration; }
            set
            {
                if (_coolDownDuration != value)
                {
                    _coolDownDuration = value;
                    NotifyOfPropertyChange(() => CoolDownDuration);
                }
            }
        }

        /// <summary>
        /// Declared async void, so control returns to the publisher at the first await and the rest
        /// runs after the pretraining check completes.
        /// </summary>
        public async void Handle(StartFTPTestMessage message)
        {
            NotificationHide();

            // run preaction checks
            if (!await PretrainingChecker.Check(false))
                return;

            // run trainer check
            if (!TrainerCheck.CheckTrainer())
                return;

            var activityManager = IoC.Get<dravivioActivityManager>();
            // For example, with UseCustomFTP off and a user FTP of 250, the test is built for 250
            // whatever CustomFTP holds.
            int ftp = _useCustomFTP ? _customFTP : _user.FTP;
            TimeSpan warmUpDuration = TimeSpan.FromMinutes(_warmUpDuration);
            TimeSpan coolDownDuration = TimeSpan.FromMinutes(_coolDownDuration);

            log.Info($"FTP test training init: FTP: {ftp}");

            var ftpTest = new dravivioTrainingFTPTest(ftp, warmUpDuration, coolDownDuration);
            var member = new dravivioTrainingFTPTestLocalUser(ftpTest, _user, activityManager);

            // The training is handed to the backend before the member is added, and the window's
            // view model wraps that same member.
            IoC.Get<dravivioApplicationBackend>().SetTraining(ftpTest);
            ftpTest.AddMember(member);

            TrainingWindow.CreateWindow(Resources.txtFtpTestTitle, new Workouts.Training.TrainingView(new Training.FtpTestViewModel(member)), new TrainingMenuView()).ShowWindow();
        }
    }
}
