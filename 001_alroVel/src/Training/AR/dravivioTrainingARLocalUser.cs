using System.IO;
using System.Linq;
using System.Reflection;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Device.ValueReader;
using alroVel.User;
using log4net;

namespace alroVel.Training.AR
{
    public delegate void dravivioARLocalUserValueAction(dravivioTrainingARLocalUser user, dravivioDeviceAttributeValue value);
    public delegate void dravivioARLocalUserRemoteControlAction(dravivioTrainingARLocalUser user, RemoteControlActionType action);

    /// <summary>
    /// A rider of this computer in the 3D client's ride: the client rides the route and records the activities into
    /// the files it is given, the rider's devices' values and remote control buttons go to it, and it sets the
    /// trainer's power, slope and the bike's gear. The activities are imported when the ride stops.
    /// </summary>
    public class dravivioTrainingARLocalUser : dravivioEventRaiser
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private readonly dravivioActivityManager activityManager;
        private dravivioDeviceMainManager deviceManager;
        private dravivioDeviceIndoorValuesReader valuesReader;
        private dravivioIDeviceRemoteControl[] remoteControls = new dravivioIDeviceRemoteControl[0];
        private dravivioArActivityDeviceInfo deviceInfo;

        private dravivioWeakEvent<dravivioARLocalUserValueAction> _ValueChanged;
        private dravivioWeakEvent<dravivioARLocalUserRemoteControlAction> _RemoteControlAction;

        public event dravivioARLocalUserValueAction ValueChanged { add { _ValueChanged += value; } remove { _ValueChanged -= value; } }
        public event dravivioARLocalUserRemoteControlAction RemoteControlAction { add { _RemoteControlAction += value; } remove { _RemoteControlAction -= value; } }

        public dravivioTrainingARLocalUser(dravivioUser user, dravivioActivityManager activityManager)
        {
            User = user;
            this.activityManager = activityManager;
        }

        public dravivioUser User { get; private set; }

        public string MainActivityFile { get; private set; }

        public string WarmUpActivityFile { get; private set; }

        public string CoolDownActivityFile { get; private set; }

        /// <summary>
        /// The activity of the ride, once the ride stopped and the client had recorded one.
        /// </summary>
        public dravivioActivity MainActivity { get; private set; }

        private dravivioDeviceTrainer Trainer
        {
            get { return User.DeviceManager?.Trainer; }
        }

        /// <summary>
        /// Names the files of the ride's activities and keeps the trainer's info the activities are imported with.
        /// </summary>
        public void Init()
        {
            MainActivityFile = activityManager.GetARActivityFilePath(User.Id + "_main");
            WarmUpActivityFile = activityManager.GetARActivityFilePath(User.Id + "_warmup");
            CoolDownActivityFile = activityManager.GetARActivityFilePath(User.Id + "_cooldown");
            MainActivity = null;

            var trainer = Trainer;
            deviceInfo = new dravivioArActivityDeviceInfo
            {
                TrainerType = trainer?.TrainerType?.Name,
                CurrentFormula = trainer == null || trainer.ControlTypeCurrentFormula,
                Statistic = new dravivioActivity.dravivioStatistic { TrainerType = trainer?.TrainerType?.Id, IsAR = true }
            };
            activityManager.SaveARActivityDeviceInfo(deviceInfo);
        }

        /// <summary>
        /// The devices' values and remote control buttons go to the listeners from now.
        /// </summary>
        public void Start()
        {
            deviceManager = User.DeviceManager;
            if (deviceManager == null)
            {
                log.Error("No devices of the user " + User.Id);
                return;
            }
            valuesReader = new dravivioDeviceIndoorValuesReader(deviceManager, deviceManager.Trainer ?? new dravivioDeviceTrainer());
            valuesReader.ValueChanged += ValuesReader_ValueChanged;
            remoteControls = deviceManager.Devices.OfType<dravivioIDeviceRemoteControl>().ToArray();
            foreach (var remoteControl in remoteControls)
            {
                remoteControl.OnRemoteControlAction += RemoteControl_OnRemoteControlAction;
            }
        }

        /// <summary>
        /// Stops handing on the devices' values and imports the activities the client recorded.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (deviceManager != null)
                {
                    valuesReader.Dispose();
                    deviceManager = null;
                }
                foreach (var remoteControl in remoteControls)
                {
                    remoteControl.OnRemoteControlAction -= RemoteControl_OnRemoteControlAction;
                }
                remoteControls = new dravivioIDeviceRemoteControl[0];

                if (MainActivityFile == null)
                    return;
                Import(WarmUpActivityFile);
                MainActivity = Import(MainActivityFile) ?? MainActivity;
                Import(CoolDownActivityFile);
            }
        }

        private dravivioActivity Import(string file)
        {
            return File.Exists(file) ? activityManager.LoadARTraining(file, deviceInfo) : null;
        }

        public bool SetPower(int power)
        {
            return Trainer != null && Trainer.SetPower(power);
        }

        public bool SetSlope(float slope)
        {
            var manager = User.DeviceManager;
            if (manager?.Trainer == null)
                return false;
            var values = manager.Devices.Select(d => d.GetCurrectValueByAttribute(dravivioAttribute.Speed)).Where(v => v != null && v.IsValid);
            var cadences = manager.Devices.Select(d => d.GetCurrectValueByAttribute(dravivioAttribute.Cadence)).Where(v => v != null && v.IsValid);
            return manager.Trainer.SetSlope(slope, values.FirstOrDefault(), cadences.FirstOrDefault());
        }

        /// <summary>
        /// Selects the bike's gear of the index (the trainer's resistance follows the gear's ratio).
        /// </summary>
        public void SetBikeGear(int gear)
        {
            var gears = User.Bike.Gears;
            if (gear >= 0 && gear < gears.Count)
                gears.SelectedGearIndex = gear;
        }

        private void ValuesReader_ValueChanged(dravivioAttributeValue value)
        {
            CallEvent(_ValueChanged, this, value);
        }

        private void RemoteControl_OnRemoteControlAction(object sender, RemoteControlActionType action)
        {
            CallEvent(_RemoteControlAction, this, action);
        }
    }
}
