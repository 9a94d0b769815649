/*
 * Edits app-wide preferences: language, unit system, route-rating display, ride options and
 * route-editor paths. Most ride options write straight into the two settings objects. The unit
 * system and language go through local fields. On load it snapshots the user with an edit
 * fingerprint. On unload, or on the exit message, it pushes the unit system to the user, saves the
 * user only if the fingerprint reports changes, and always saves both settings objects.
 */
using Sydenor.Translations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using alroVel;
using Caliburn.Micro;
using alroVel.Synchronization;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Training;


namespace EvriNia.Settings
{
    public class GeneralViewModel : SubscribedViewModelBase, Caliburn.Micro.IHandle<OnExitMessage>
    {
        // Model
        private readonly dravivioUser _user;
        /// <summary>
        /// Supplies the executable and folder pickers used by the route-editor actions.
        /// </summary>
        private readonly DialogService _dialogService;
        /// <summary>
        /// Asked to reload editor routes whenever the created-routes directory changes.
        /// </summary>
        private readonly alroVel.Route.RouteVideo.dravivioRouteVideoManager _videoManager;

        // Settings
        private readonly Properties.Settings _settings = Properties.Settings.Default;
        /// <summary>
        /// The ride properties below write here at once; nothing persists until Save calls
        /// SaveQuietly.
        /// </summary>
        private readonly Properties.RideSettings _rideSettings = Properties.RideSettings.Default;

        // View Variables
        private dravivioUser.dravivioUserUnitSystem _unitSystem;
        /// <summary>
        /// Holds the language last picked or loaded; it goes to disk through CultureHelper only
        /// when it differs from the current language.
        /// </summary>
        private string _lang;

        private readonly SettingsMockPowerViewModel _settingsMockPower;
        /// <summary>
        /// Keys are language codes from CultureHelper.SupportedLangs, in their order; values are
        /// the localized names from GetLangName.
        /// </summary>
        private OrderedDictionary _langOptions;
        private OrderedDictionary _unitSystemOptions;
        /// <summary>
        /// Order is plain power first, then power per kg; RidePartnerPower maps to and from these
        /// two strings.
        /// </summary>
        private readonly string[] _ridePartnerPowerOptions;
        /// <summary>
        /// Snapshot of the user taken in DoLoad. Save skips the user save while it is null, that
        /// is, before a load and after an unload.
        /// </summary>
        private dravivioEditFingerPrint _editFingerPrint;


        /// <summary>
        /// Builds only the option lists. Current values are read in DoLoad, so the bound fields
        /// stay unset until the view loads.
        /// </summary>
        public GeneralViewModel(dravivioUsersManager usersManager, 
                                alroVel.Route.RouteVideo.dravivioRouteVideoManager videoManager,
                                DialogService dialogService)
        {
            _user = usersManager.LoggedUser;
            _videoManager = videoManager;
            _dialogService = dialogService;

            _settingsMockPower = new SettingsMockPowerViewModel(_user);

            IList<string> langOptions = CultureHelper.SupportedLangs;
            _langOptions = new OrderedDictionary(langOptions.Count);
            foreach (string lang in langOptions)
            {
                _langOptions.Add(lang, GetLangName(lang));
            }
            
            _unitSystemOptions = new OrderedDictionary(2);
            _unitSystemOptions.Add(dravivioUser.dravivioUserUnitSystem.Metric, Resources.txtUnitSystem_Metric);
            _unitSystemOptions.Add(dravivioUser.dravivioUserUnitSystem.English, Resources.txtUnitSystem_English);

            _ridePartnerPowerOptions = new[]
            {
                Resources.txtPower,
                Resources.txtPowerPerKg
            };
        }

#region Binding
            public IEnumerable LangOptions 
        {
            get { return _langOptions; }
            // keys=lang, values=names
        }

        /// <summary>
        /// Exposes the selected language as a key and name pair so it can bind against the entries
        /// of LangOptions.
        /// </summary>
        public DictionaryEntry LangKeyValue
        {
            get
            {
                string name = GetLangName(_lang);
                return new DictionaryEntry(_lang, name);
            }
            set
            {
                _lang = (string)value.Key;
                // The language is compared with the language currently in use, not the previous
                // _lang. Picking the active language again therefore neither saves nor shows the
                // "language changed" notice.
                string oldLang = CultureHelper.CurrentSupportedLang;
                NotifyOfPropertyChange("LangKeyValue");

                if (_lang != oldLang)
                {
                    CultureHelper.SaveCulture(_lang);
                    _messenger.PublishOnUIThread(NotificationMessage.Info(Resources.txtLanguageChanged, this));
                }
            }
        }

        public IEnumerable UnitSystemOptions
        {
            get { return _unitSystemOptions; }
            // keys=enum, values=names
        }

        /// <summary>
        /// The getter indexes _unitSystemOptions, so _unitSystem must hold Metric or English;
        /// DoLoad fills it from the user.
        /// </summary>
        public DictionaryEntry UnitSystemKeyValue
        {
            get
            {
                return new DictionaryEntry(_unitSystem, _unitSystemOptions[_unitSystem]);
            }
            set
            {
                // Only the local field changes here; the user object receives the value in Save.
                _unitSystem = (dravivioUser.dravivioUserUnitSystem)value.Key;
                NotifyOfPropertyChange("UnitSystemKeyValue");
            }
        }

        public SettingsMockPowerViewModel SettingsMockPower
        {
            get { return _settingsMockPower; }
        }

        public bool ShowRating
        {
            get { return !_settings.DoNotShowRouteRating; }
            set
            {
                _settings.DoNotShowRouteRating = !value;
                NotifyOfPropertyChange("ShowRating");
            }
        }
        public bool RideAutoPause
        {
            get { return _rideSettings.AutoPause; }
            set
            {
                _rideSettings.AutoPause = value;
                NotifyOfPropertyChange("RideAutoPause");
            }
        }
        public bool RideFullscreen
        {
            get { return _rideSettings.Fullscreen; }
            set
            {
                _rideSettings.Fullscreen = value;
                NotifyOfPropertyChange("RideFullscreen");
            }
        }

        /// <summary>
        /// Static choice list for the refresh-rate picker; the setter does not restrict values to
        /// it.
        /// </summary>
        public static int[] StreetviewRefreshRateOptions = new[] { 1, 3, 5, 10, 20 };
        public int StreetviewRefreshRate
        {
            get { return _rideSettings.StreetviewRefreshRate; }
            set
            {
                _rideSettings.StreetviewRefreshRate = value;
                NotifyOfPropertyChange("StreetviewRefreshRate");
            }
        }

        public bool LoopTraining
        {
            get { return _rideSettings.EnableTrainingLoop; }
            set
            {
                _rideSettings.EnableTrainingLoop = value;
                NotifyOfPropertyChange("LoopTraining");
            }
        }
        public bool RideWarmUp
        {
            get { return _rideSettings.WarmUp; }
            set
            {
                _rideSettings.WarmUp = value;
                NotifyOfPropertyChange("RideWarmUp");
            }
        }
        public bool RideCoolDown
        {
            get { return _rideSettings.CoolDown; }
            set
            {
                _rideSettings.CoolDown = value;
                NotifyOfPropertyChange("RideCoolDown");
            }
        }

        public bool EnableMultiRideStreaming
        {
            get { return _rideSettings.EnableMultiRideStream; }
            set
            {
                _rideSettings.EnableMultiRideStream = value;
                NotifyOfPropertyChange("EnableMultiRideStreaming");
            }
        }

        public bool EnableHotCalibrationDialog
        {
            get { return _rideSettings.EnableHotCalibrationDialog; }
            set
            {
                _rideSettings.EnableHotCalibrationDialog = value;
                NotifyOfPropertyChange("EnableHotCalibrationDialog");
            }
        }

        public IEnumerable RideGoogleMapTypeOptions
        {
            get { return Enum.GetValues(typeof (GoogleMapType)); }
        }
        public GoogleMapType RideGoogleMapType
        {
            get { return _rideSettings.GoogleMapType; }
            set
            {
                _rideSettings.GoogleMapType = value;
                NotifyOfPropertyChange("RideGoogleMapType");
            }
        }
        public IEnumerable RidePartnerDifferenceOptions
        {
            get { return Enum.GetValues(typeof(Difference)); }
        }
        public Difference RidePartnerDifference
        {
            get { return _rideSettings.PartnerDifference; }
            set
            {
                _rideSettings.PartnerDifference = value;
                NotifyOfPropertyChange("RidePartnerDifference");
            }
        }
        public string[] RidePartnerPowerOptions
        {
            get { return _ridePartnerPowerOptions; }
        }
        /// <summary>
        /// The setting is a bool where true means power per kg. The setter compares against the
        /// localized text, so any other string stores false. It raises no change notice.
        /// </summary>
        public string RidePartnerPower
        {
            get { return _rideSettings.PartnerPower ? Resources.txtPowerPerKg : Resources.txtPower ; }
            set { _rideSettings.PartnerPower = (value == Resources.txtPowerPerKg); }
        }
        public bool RideDetailAltitudeChart
        {
            get { return _rideSettings.DetailAltitudeChart; }
            set
            {
                _rideSettings.DetailAltitudeChart = value;
                NotifyOfPropertyChange("RideDetailAltitudeChart");
            }
        }
		public bool ShowCurrentValuesPanel
        {
            get { return _rideSettings.ShowCurrentValuesPanel; }
            set
            {
                _rideSettings.ShowCurrentValuesPanel = value;
                NotifyOfPropertyChange("ShowCurrentValuesPanel");
            }
        }
        public bool RideSecondaryView
        {
            get { return _rideSettings.ShowSecondaryView; }
            set
            {
                _rideSettings.ShowSecondaryView = value;
                NotifyOfPropertyChange("RideSecondaryView");
            }
        }
        public bool RideGraph
        {
            get { return _rideSettings.GraphPanel; }
            set
            {
                _rideSettings.GraphPanel = value;
                NotifyOfPropertyChange("RideGraph");
            }
        }
        public bool RideDisplayAutoLaps
        {
            get { return _rideSettings.DisplayAutoLaps; }
            set
            {
                _rideSettings.DisplayAutoLaps = value;
                NotifyOfPropertyChange("RideDisplayAutoLaps");
            }
        }
        public bool MuteVideo
        {
            get { return _rideSettings.MuteVideo; }
            set
            {
                _rideSettings.MuteVideo = value;
                NotifyOfPropertyChange("MuteVideo");
            }
        }

        /// <summary>
        /// An empty stored name means the default editor. The getter then shows the localized
        /// default-file text instead of a path.
        /// </summary>
        public string RouteEditorFileName
        {
            get
            {
                return !string.IsNullOrEmpty(_settings.RouteEditorFileName) ? _settings.RouteEditorFileName : Resources.txtDefaultFile;
            }
            set
            {
                // RouteEditorFileNameDefault passes null here. The stored value then counts as
                // empty, so IsDefaultRouteEditorFileName turns true.
                _settings.RouteEditorFileName = StringHelper.NullToEmpty(value);
                NotifyOfPropertyChange("RouteEditorFileName");
                // IsDefaultRouteEditorFileName is derived from the same setting, so it must be
                // re-announced too.
                NotifyOfPropertyChange(() => IsDefaultRouteEditorFileName);
            }
        }

        public bool IsDefaultRouteEditorFileName
        {
            get { return string.IsNullOrEmpty(_settings.RouteEditorFileName); }
        }

        public string CreatedRoutesDirectory
        {
            get { return alroVel.Route.OldModel.EditorRouteManager.EditorDirectory; }
            set
            {
                // The early return keeps an unchanged folder from triggering a full reload of the
                // editor routes.
                if (alroVel.Route.OldModel.EditorRouteManager.EditorDirectory == value)
                {
                    return;
                }

                alroVel.Route.OldModel.EditorRouteManager.EditorDirectory = value;
                NotifyOfPropertyChange("CreatedRoutesDirectory");
                NotifyOfPropertyChange(() => IsDefaultCreatedRoutesDirectory);
                // Reloads after the directory is switched so the route list reflects the new
                // folder.
                _videoManager.ReloadEditorRoutes();
            }
        }

        public bool IsDefaultCreatedRoutesDirectory
        {
            get { return alroVel.Route.OldModel.EditorRouteManager.IsDefaultEditorDirectory; }
        }

#endregion

#region Loading Handling
        /// <summary>
        /// Reads the user and culture values into local fields. It then takes the fingerprint
        /// before any edit, so Save can tell what changed. Refresh then re-announces every property
        /// to the bindings.
        /// </summary>
        protected override void DoLoad()
        {
            base.DoLoad();
            _unitSystem = _user.UnitSystem;
            _lang = CultureHelper.GetSavedSupportedLang();
            LoadEditFingerPrint();

            // Hides any notification that this view model raised.
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));
            Refresh();
        }

        /// <summary>
        /// Save runs while the fingerprint still exists, so it can decide whether the user needs
        /// saving. The fingerprint is cleared afterwards.
        /// </summary>
        protected override void DoUnload()
        {
            Save();
            ClearEditFingerPrint();
            base.DoUnload();
        }
#endregion

#region Actions
        public void RouteEditorFileNameChoose()
        {
            // A null result means the dialog was cancelled, and the current setting is kept.
            string file = _dialogService.OpenExeDialog();
            if (file == null)
            {
                return;
            }

            RouteEditorFileName = file;
        }

        public void RouteEditorFileNameDefault()
        {
            RouteEditorFileName = null;
        }

        public void CreatedRoutesChooseStorage()
        {
            // Opens at the current directory; a null result means cancel.
            string folder = _dialogService.OpenFolderDialog(CreatedRoutesDirectory);
            if (folder == null)
            {
                return;
            }

            CreatedRoutesDirectory = folder;
        }

        public void CreatedRoutesDefaultStorage()
        {
            // Hands null to the route manager; the path it falls back to is decided there.
            CreatedRoutesDirectory = null;
        }
#endregion

#region Private & Protected
        /// <summary>
        /// Looks up the resource "txtLang_" + code. For example, "de" reads txtLang_de. A missing
        /// resource yields "Unknown language de" instead of null.
        /// </summary>
        private string GetLangName(string lang)
        {
            string langName = "txtLang_" + lang;
            string name = Resources.ResourceManager.GetString(langName);
            if (name == null)
            {
                name = "Unknown language " + lang;
            }
            return name;
        }

        private void Save()
        {
            // The unit system is always copied onto the user, even when the user is not saved.
            _user.UnitSystem = _unitSystem;
            // Without a fingerprint (no load happened), the user is never saved; otherwise, it is
            // saved only when ShouldBeSaved reports a change since DoLoad.
            if (_editFingerPrint != null && _user.ShouldBeSaved(_editFingerPrint))
            {
                _user.Save();
            }

            // Both settings objects are saved on every call, whether or not anything changed.
            _settings.SaveQuietly();
            _rideSettings.SaveQuietly();
        }
        private void LoadEditFingerPrint()
        {
            _editFingerPrint = _user.CreateEditFingerPrint();
        }

        private void ClearEditFingerPrint()
        {
            _editFingerPrint = null;
        }
#endregion

        /// <summary>
        /// On application exit it calls Unload so the DoUnload override can save pending edits.
        /// </summary>
        public void Handle(OnExitMessage message)
        {
            Unload();
        }

    }
}
