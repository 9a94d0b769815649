/*
 * View model for the in-training settings panel. Most properties read and write the shared
 * RideSettings.Default directly. Several also push the change to the parent training view model,
 * such as the map, the mini graph, the altitude chart detail, the data panel and the secondary
 * view, or publish a message on the UI thread. Map zoom and video visibility are held only in this
 * instance. Settings are saved when the view model unloads, and Close detaches it by clearing the
 * parent's Settings.
 */
using Caliburn.Micro;
using alroVel;
using System;
using System.Collections;
using System.Linq;
using EvriNia.Helper;
using EvriNia.Properties;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Settings;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public class SettingsViewModel : SubscribedViewModelBase
    {
        #region Field

        readonly ProfileTrainingViewModel _parent;
        SettingsMockPowerViewModel _settingsMockPower;
		GoogleMapType[] _mapTypes;
		string[] _partnerPowerOptions;

		double _mapZoom;
		bool _showVideo;

        #endregion

        #region Constructor

        public SettingsViewModel(ProfileTrainingViewModel parent)
        {
            Preconditions.CheckArgumentNotNull(parent, "parent");

            _parent = parent;

            // The mock-power settings are built for the parent's user.
            _settingsMockPower = new SettingsMockPowerViewModel(_parent.User);

            // Every GoogleMapType value is offered, in enum order.
            _mapTypes = System.Enum.GetValues(typeof(GoogleMapType)).Cast<GoogleMapType>().ToArray();
            // The zoom starts at the map's default and is not read from saved settings.
            _mapZoom = GoogleMaps.DefaultZoom;

			// The two entries must match the texts that PartnerPower compares against.
			_partnerPowerOptions = new string[]
			{
				Resources.txtPower,
				Settings.Resources.txtPowerPerKg
			};

			// The reality level settings are hidden when the parent is a race.
			ShowRealityLevelSettings = !parent.IsRace;
        }

        #endregion

        public string PartnerPower
		{
			get
			{
				if(!RideSettings.Default.PartnerPower)
				{
					return Resources.txtPower;
				}

				return Settings.Resources.txtPowerPerKg;
			}
			set
			{
				// Any value other than the per-kg text stores false, which means plain power.
				RideSettings.Default.PartnerPower = (value == Settings.Resources.txtPowerPerKg);
			}
		} 

		private bool _showRealityLevelSettings;
		public bool ShowRealityLevelSettings
		{
			get{ return _showRealityLevelSettings; }
			set
			{
				_showRealityLevelSettings = value;
				NotifyOfPropertyChange("ShowRealityLevelSettings");
			}
		}

		public float RealityLevel
		{
			// The reality level is stored on the parent's local rider, not in RideSettings.
			get { return _parent.LocalRider.RealityMode; }
			set
			{
				_parent.LocalRider.RealityMode = value;
				NotifyOfPropertyChange("RealityLevel");
			}
		}

		public bool HasVideo
		{
			get { return _parent.HasVideo; }
		}

		public bool HasVideoAndGps
		{
			get { return _parent.HasVideoAndGps; }
		}

		public string[] PartnerPowerOptions
		{
			get { return _partnerPowerOptions; }
		}

		public GoogleMapType[] MapTypes
		{
			get { return _mapTypes; }
		}

        public GoogleMapType MapType
		{
			get { return RideSettings.Default.GoogleMapType; }
			set
			{
				if(RideSettings.Default.GoogleMapType != value)
				{
					RideSettings.Default.GoogleMapType = value;
					// The map is told to reapply its type only when the stored type actually
					// changes.
					_parent.Map.SetMapType();
				}
			}
		}

		public IEnumerable DifferenceOptions
		{
			get
			{
				return Enum.GetValues(typeof(Difference));
			}
		}

		public Difference PartnerDifference
		{
			get
			{
				return RideSettings.Default.PartnerDifference;
			}
			set
			{
				RideSettings.Default.PartnerDifference = value;
				NotifyOfPropertyChange("PartnerDifference");
			}
		}

		public double MapZoom
		{
			get { return _mapZoom; }
			set
			{
				if(_mapZoom != value)
				{
					_mapZoom = value;
                    // The new zoom is applied to the parent's map before the notification is
                    // raised.
                    _parent.Map.SetZoom(value, false);
					NotifyOfPropertyChange("MapZoom");
				}
			}
		}

		public bool AutoPause
		{
			get { return RideSettings.Default.AutoPause; }
			set
			{
				if(RideSettings.Default.AutoPause != value)
				{
					RideSettings.Default.AutoPause = value;
					NotifyOfPropertyChange("AutoPause");
				}
			}
		}

        public bool ShowPedalData
        {
            get { return _parent.ShowPedalData; }
            set
            {
                // The value is forwarded without a notification from this view model.
                _parent.ShowPedalData = value;
            }
        }

        /// <summary>
        /// Pedal data can be shown only when the parent has pedal data.
        /// </summary>
        public bool PedalDataEnabled
        {
            get { return _parent.PedalData != null; }
        }

        public bool DetailAltitudeChart
		{
			get { return RideSettings.Default.DetailAltitudeChart; }
			set
			{
				if(RideSettings.Default.DetailAltitudeChart != value)
				{
					RideSettings.Default.DetailAltitudeChart = value;
					// The parent's altitude chart is updated in the same step as the saved
					// setting.
					_parent.ShowAltitudeChartDetail = value;
					NotifyOfPropertyChange("DetailAltitudeChart");
				}
			}
		}

		public bool WarmUp
		{
			get { return RideSettings.Default.WarmUp; }
			set
			{
				if(RideSettings.Default.WarmUp != value)
				{
					RideSettings.Default.WarmUp = value;
					NotifyOfPropertyChange("WarmUp");
				}
			}
		}

		public bool ShowCurrentValuesPanel
		{
			get { return RideSettings.Default.ShowCurrentValuesPanel; }
			set
			{
				// This setter has no equality guard, so every set notifies and updates the
				// parent's panel visibility.
				RideSettings.Default.ShowCurrentValuesPanel = value;
				NotifyOfPropertyChange("ShowCurrentValuesPanel");
				_parent.SetCurrentDataPanelVisibility(value);
			}
		}

		public bool CoolDown
		{
			get { return RideSettings.Default.CoolDown; }
			set
			{
				if(RideSettings.Default.CoolDown != value)
				{
					RideSettings.Default.CoolDown = value;
					NotifyOfPropertyChange("CoolDown");
				}
			}
		}

		public bool LoopTraining
		{
			get { return RideSettings.Default.EnableTrainingLoop; }
			set
			{
				RideSettings.Default.EnableTrainingLoop = value;
				NotifyOfPropertyChange("LoopTraining");
			}
		}

		public int StreetviewRefreshRate
		{
			get { return RideSettings.Default.StreetviewRefreshRate; }
			set
			{
				RideSettings.Default.StreetviewRefreshRate = value;
				NotifyOfPropertyChange("StreetviewRefreshRate");
				// A refresh-rate message is published on every set, even when the value is
				// unchanged.
				_messenger.PublishOnUIThread(new StreetviewRefreshRateChangedMessage());
			}
		}

		public bool ShowGraph
		{
			get { return RideSettings.Default.GraphPanel; }
			set
			{
				if(RideSettings.Default.GraphPanel != value)
				{
					RideSettings.Default.GraphPanel = value;
					// The parent's mini graph visibility follows the saved graph panel setting.
					_parent.ShowGraphMini = value;
					NotifyOfPropertyChange("ShowGraph");
				}
			}
		}

		public bool ShowVideo
		{
			// This value is not saved; it starts false for each instance.
			get { return _showVideo; }
			set
			{
				if(_showVideo != value)
				{
					_showVideo = value;
					NotifyOfPropertyChange("ShowVideo");
					// The change is broadcast with the new value only when it actually changes.
					_messenger.PublishOnUIThread(new ShowRouteVideoChangeMessage(_showVideo));
				}
			}
		}

		public bool ShowSecondaryView
		{
			get { return RideSettings.Default.ShowSecondaryView; }
			set
			{
				RideSettings.Default.ShowSecondaryView = value;
                _parent.ShowSecondaryView = value;
                NotifyOfPropertyChange("ShowSecondaryView");
			}
		}

		public SettingsMockPowerViewModel SettingsMockPower
		{
			get { return _settingsMockPower; }
		}

		/// <summary>
		/// All changes made through this view model are saved here at once, when it unloads.
		/// </summary>
		protected override void DoUnload()
		{
			RideSettings.Default.SaveQuietly();
		}

        public void Close()
        {
            // Clearing the parent's Settings is how this panel closes.
            _parent.Settings = null;
        }
	}
}
