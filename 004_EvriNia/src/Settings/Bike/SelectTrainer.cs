/*
 * Drives a three-step trainer picker inside an InfoWindow: first a brand list, then the distinct
 * trainer names of that brand, then the resistance-level variants of one name. Making one step
 * visible hides the other two and resets a selection index. Picking a brand fills allTrainers,
 * which the later steps filter. Once a single trainer type is fixed, the window content becomes
 * the sensor selection view, and for CYCLUS2_GENERAL trainers a one-shot Closed handler opens the
 * sensor detail dialog. SetManager and InfoWindow must be set before use.
 */
using alroVel;
using alroVel.Device;
using alroVel.Device.Trainer;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using System.Linq;
using log4net;
using System.Collections.Generic;
using Caliburn.Micro;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Message type with no data.
    /// </summary>
    public class RefreshTrainerMessage
    {
        
    }

    public partial class SelectTrainerView : UserControl
    {
        public SelectTrainerView()
        {
            this.InitializeComponent();
        }
    }

    public class SelectTrainerViewModel : ViewModelBase
    {
        /// <summary>
        /// Collapses each run of two or more whitespace characters to one space, so "a   b" becomes
        /// "a b".
        /// </summary>
        private static readonly Regex trimmer = new Regex(@"\s\s+", RegexOptions.Compiled);

        public SelectTrainerViewModel(dravivioTrainerManager trainerManager)
        {
            this.trainerManager = trainerManager;
            // false sorts before true, so the brand named Other goes last, featured brands come
            // before the rest, and names break ties. For example, Other, Beta and a featured Alpha
            // become Alpha, Beta, Other.
            Brands = trainerManager.GetBrands().OrderBy(b => b.Name == "Other").ThenBy(b => !b.Featured).ThenBy(b => b.Name).ToArray();
        }

        public IInfoWindow InfoWindow { private get; set; }

        public IEnumerable<dravivioTrainerBrand> Brands { get; private set; }
        public dravivioTrainerType[] Trainers { get; private set; }
        public IEnumerable<dravivioTrainerType> TrainersResistanceLevels { get; private set; }
        private dravivioTrainerManager trainerManager;
        private dravivioDeviceMainManager manager;
        /// <summary>
        /// Holds every trainer type of the selected brand, including variants that share a name; it
        /// is null until SelectBrand runs.
        /// </summary>
        private dravivioTrainerType[] allTrainers;
        private string selectedBrandName;

        public string SelectTrainerText
        {
            // Before a brand is picked, selectedBrandName is null and formats as empty text; the
            // trimmer then closes any double spaces in the result.
            get { return trimmer.Replace(string.Format(Resources.txtSelectTheTrainer, selectedBrandName), " "); }
        }

        private bool _showTrainers;
        private bool _showResistanceLevels;
        private bool _brandSelected;
        private bool _showBrands = true;

        public bool ShowBrands
        {
            get { return _showBrands; }
            set
            {
                // Showing brands hides the other two steps and clears the resistance-level index.
                // Assigning false only stores the value, so the nested setters do not call each
                // other in a loop.
                if(value)
                {
                    ShowTrainers = ShowResistanceLevels = false;
                    SelectedResistanceLevel = -1;
                }

                _showBrands = value;
                NotifyOfPropertyChange("ShowBrands");
            }
        }

        public bool ShowTrainers
        {
            get { return _showTrainers; }
            set
            {
                // Showing trainers hides the other two steps and resets the brand index to -1.
                if (value)
                {
                    ShowBrands = ShowResistanceLevels = false;
                    SelectedBrand = -1;
                }

                _showTrainers = value;
                NotifyOfPropertyChange("ShowTrainers");
            }
        }

        public bool ShowResistanceLevels
        {
            get { return _showResistanceLevels; }
            set
            {
                // Showing resistance levels hides the other two steps and resets the trainer index
                // to -1.
                if (value)
                {
                    ShowBrands = ShowTrainers = false;
                    SelectedTrainer = -1;
                }

                _showResistanceLevels = value;
                NotifyOfPropertyChange("ShowResistanceLevels");
            }
        }

        public bool BrandSelected
        {
            get { return _brandSelected; }
            set
            {
                _brandSelected = value;
                NotifyOfPropertyChange("BrandSelected");
            }
        }

        private int _selectedTrainer;
        private int _selectedBrand;
        private int _selectedResistanceLevel;

        public int SelectedTrainer
        {
            get { return _selectedTrainer; }
            set { _selectedTrainer = value; NotifyOfPropertyChange("SelectedTrainer");}
        }

        public int SelectedBrand
        {
            get { return _selectedBrand; }
            set { _selectedBrand = value; NotifyOfPropertyChange("SelectedBrand"); }
        }

        public int SelectedResistanceLevel
        {
            get { return _selectedResistanceLevel; }
            set { _selectedResistanceLevel = value; NotifyOfPropertyChange("SelectedResistanceLevel"); }
        }

        public void SetManager(dravivioDeviceMainManager manager)
        {
            this.manager = manager;
        }

        public void SelectBrand(dravivioTrainerBrand brand)
        {
            if (brand == null)
                return;

            selectedBrandName = brand.Name;
            
            allTrainers = trainerManager.GetTrainerTypesByBrand(brand.Name);
            // Keeps one entry per name, taking the first type in each group, and puts MOCK-class
            // trainers last, then orders by name. For example, types X(level 1), X(level 2) and Y
            // give the trainers X, Y.
            Trainers = allTrainers.
                GroupBy(t => t.Name).
                Select(g => g.First()).
                OrderBy(t => t.TrainerClass == dravivioTrainerTypeClass.MOCK).
                ThenBy(t => t.Name).
                ToArray();

            // A brand whose only trainer carries the brand's own name skips the trainer list and
            // goes straight to the level step or the sensor view.
            if(Trainers.Length == 1 && Trainers[0].Name == selectedBrandName)
            {
                SelectTrainer(Trainers[0]);
                ShowTrainers = false;
                BrandSelected = false;
                return;
            }


            NotifyOfPropertyChange("Trainers");
            NotifyOfPropertyChange("SelectTrainerText");
            ShowTrainers = true;
            BrandSelected = true;
        }

        public void SelectTrainer(dravivioTrainerType trainer)
        {
            if (trainer == null)
                return;

            // Collects all variants of the chosen name, lowest resistance level first. SelectBrand
            // must have run, because allTrainers is filled only there.
            var trainerTypes = allTrainers.
                Where(t => t.Name == trainer.Name).
                OrderBy(t => t.ResistanceLevel).
                ToArray();

            // When no type with that name is in allTrainers, the error is logged and the current
            // step stays shown.
            if(trainerTypes.Length == 0)
            {
                dravivioLogger.GetLogger(this).
                    Error(String.Format("Not found trainer by name: {0}", trainer.Name));

                return;
            }

            // A single variant needs no level choice and goes straight to the sensors.
            if (trainerTypes.Length == 1)
            {
                ShowSelectSensors(trainer);
                return;
            }
                       
            // Several variants, for example levels 1, 2 and 3, are listed so the user can choose a
            // level.
            TrainersResistanceLevels = trainerTypes;
            NotifyOfPropertyChange(() => TrainersResistanceLevels);

            ShowResistanceLevels = true;
        }

        public void SelectResistanceLevel(dravivioTrainerType trainer)
        {
            if (trainer == null)
                return;

            ShowSelectSensors(trainer);
        }

        /// <summary>
        /// Replaces the window's content, so the picker is no longer shown. The sensors view
        /// receives the manager that was set through SetManager.
        /// </summary>
        private void ShowSelectSensors(dravivioTrainerType trainerType)
        {
            SelectSensorsView view = new SelectSensorsView();

            SelectSensorsViewModel selectSensorsViewModel = (SelectSensorsViewModel)view.GetBindModel();
            selectSensorsViewModel.SetData(manager, trainerType);
            selectSensorsViewModel.GoBackAllowed = true;
            InfoWindow.MainContent = view;

            if(trainerType.TrainerClass == dravivioTrainerTypeClass.CYCLUS2_GENERAL)
            {
                // Removing the handler before adding it keeps a single subscription when this path
                // runs more than once.
                InfoWindow.Closed -= InfoWindow_Closed;
                InfoWindow.Closed += InfoWindow_Closed;
            }
        }

        void ShowSensorDetail(dravivioDevice trainerDevice)
        {
            SensorDetailViewModel detail = IoC.Get<SensorDetailViewModel>();
            detail.WithTrainer(trainerDevice);
            SensorDetailView.ShowInDialog(detail);
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            // Drops any Closed handler left from an earlier use and starts with no selection in
            // any list.
            InfoWindow.Closed -= InfoWindow_Closed;
            SelectedBrand = SelectedTrainer = SelectedResistanceLevel = -1;
        }

        private void InfoWindow_Closed(object sender, EventArgs e)
        {
            // The handler detaches itself first, so it runs once for each subscription.
            InfoWindow.Closed -= InfoWindow_Closed;

            // Checks the trainer actually configured on the manager, not the type picked here. The
            // detail dialog opens only when that device's represented trainer class is
            // CYCLUS2_GENERAL.
            var trainerDevice = manager.Trainer?.ResistanceControllerDevice;

            if (trainerDevice != null &&
                trainerDevice.DeviceInfo.RepresentedTrainerInfo.TrainerClass ==
                dravivioTrainerTypeClass.CYCLUS2_GENERAL)
                ShowSensorDetail(trainerDevice);
        }
    }
}
