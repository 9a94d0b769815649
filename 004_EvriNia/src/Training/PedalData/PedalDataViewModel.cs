/*
 * Gathers pedal data from one training member and spreads it over two balance view models and two
 * plot view models, one pair for each pedal. SetData supplies the member, the access flag and the
 * show flag. The member's events are subscribed on load or right away when already loaded, and
 * hotkeys that cycle the plot style are registered against the hosting window. IsVisible combines
 * the show flag with balance support or shown advanced data, and each of its inputs raises a
 * change for it. Unload reverses the load steps in the opposite order.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Device.Controller;
using alroVel.Device.PedalData;
using alroVel.Training.Member;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Properties;

namespace EvriNia.Training.PedalData
{
    public class PedalDataViewModel : ViewModelBase
    {
        public const double CONTROL_WIDTH = 300;
        /// <summary>
        /// Five-second limit used by CheckStopwatch.
        /// </summary>
        private static readonly TimeSpan NON_ACTIVITY_TIMEOUT = TimeSpan.FromSeconds(5D);

        private dravivioITrainingMember _member;
        private double _lastBalanceValue;
        private bool _pedalBalanceSupported;
        private bool _advancedPedalDataSupported;
        private bool _hasAdvancedPedalDataAccess;
        private bool _showAdvancedPedalDataNoAccess;
        private bool _showPedalData;
        private WindowHotkeys _hotkeys;

        public PedalDataViewModel(PedalBalanceViewModel leftPedalBalance,
            PedalBalanceViewModel rightPedalBalance, AdvancedPedalDataPlotViewModel leftPedalPlot,
            AdvancedPedalDataPlotViewModel rightPedalPlot)
        {
            LeftPedalBalance = leftPedalBalance;
            RightPedalBalance = rightPedalBalance;
            LeftPedalPlot = leftPedalPlot;
            RightPedalPlot = rightPedalPlot;
        }

        public bool ShowPedalData
        {
            get => _showPedalData;
            set
            {
                _showPedalData = value;
                NotifyOfPropertyChange(nameof(ShowPedalData));
                // IsVisible depends on this flag, so bindings to it have to refresh too. This
                // setter notifies even when the value does not change.
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool PedalBalanceSupported
        {
            get => _pedalBalanceSupported;
            set
            {
                if (_pedalBalanceSupported == value)
                    return;
                _pedalBalanceSupported = value;
                NotifyOfPropertyChange(nameof(PedalBalanceSupported));
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public bool AdvancedPedalDataSupported
        {
            get => _advancedPedalDataSupported;
            set
            {
                if (_advancedPedalDataSupported == value)
                    return;
                _advancedPedalDataSupported = value;
                NotifyOfPropertyChange(nameof(AdvancedPedalDataSupported));
            }
        }

        public bool ShowAdvancedPedalData
        {
            // The flag read and written here is _showAdvancedPedalDataNoAccess;
            // OnAdvanceDataReceived sets it from the access flag passed to SetData.
            get => _showAdvancedPedalDataNoAccess;
            set
            {
                if (_showAdvancedPedalDataNoAccess == value)
                    return;
                _showAdvancedPedalDataNoAccess = value;
                NotifyOfPropertyChange(nameof(ShowAdvancedPedalData));
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Example: shown, no balance data yet and no advanced data access gives false. When the
        /// first balance value arrives, PedalBalanceSupported turns true and IsVisible becomes
        /// true.
        /// </summary>
        public bool IsVisible => ShowPedalData && (PedalBalanceSupported || ShowAdvancedPedalData);

        public PedalBalanceViewModel LeftPedalBalance { get; private set; }

        public PedalBalanceViewModel RightPedalBalance { get; private set; }

        public AdvancedPedalDataPlotViewModel LeftPedalPlot { get; private set; }

        public AdvancedPedalDataPlotViewModel RightPedalPlot { get; private set; }

        protected override void DoLoad()
        {
            base.DoLoad();
            MemberSubscribe();
            RegisterHotkeys();
        }

        protected override void DoUnload()
        {
            DisposeHotkeys();
            MemberUnsubscribe();
            base.DoUnload();
        }

        public void SetData(dravivioITrainingMember member, bool hasAdvancedPedalDataAccess,
            bool showPedalData)
        {
            _member = member;
            _hasAdvancedPedalDataAccess = hasAdvancedPedalDataAccess;
            ShowPedalData = showPedalData;
            // _member is dereferenced here, so SetData needs a non-null member. Balance is treated
            // as supported once the member already has a last pedal-balance value.
            PedalBalanceSupported = _member.GetLastActivityValueByAttribute(dravivioAttribute.PEDAL_BALANCE) != null;

            // Before load, DoLoad does the subscribing; after load it has to happen here, or no
            // values would arrive until the next load.
            if (IsLoaded)
                MemberSubscribe();
        }

        public void ChangePlotStyle()
        {
            if (!ShowPedalData)
                return;
            // Both plots take the style that Next yields from the left plot's current style, so
            // the two pedals always show the same style.
            var plotStyle = LeftPedalPlot.PlotStyle.Next<AdvancedPedalDataPlotStyle>();
            LeftPedalPlot.PlotStyle = plotStyle;
            RightPedalPlot.PlotStyle = plotStyle;
        }

        private void OnValueChanged(dravivioITrainingMember member, dravivioAttributeValue attributeValue)
        {
            switch (attributeValue.Attribute)
            {
                case dravivioAttribute.PEDAL_BALANCE:
                    // The balance is cached even while pedal data is hidden, so it is current once
                    // the display is switched on.
                    _lastBalanceValue = attributeValue.GetValidValue();
                    PedalBalanceSupported = true;
                    break;
                default:
                    break;
            }

            if (!ShowPedalData)
                return;
            // Any attribute change redraws the balance from the cached value. Before the first
            // balance value arrives, the cache holds 0.
            UpdatePedalBalance(_lastBalanceValue);
        }

        private void UpdatePedalBalance(double rightPedalValue)
        {
            if (!dravivioAttributeValue.IsValidValue(rightPedalValue))
            {
                InvalidatePedalBalance();
                return;
            }

            // The incoming value is the right pedal's share and the left pedal gets the rest of
            // 100: 52 gives right 52 and left 48.
            RightPedalBalance.Value = rightPedalValue;
            LeftPedalBalance.Value = 100d - rightPedalValue;
        }

        private void InvalidatePedalBalance()
        {
            // Both sides get NaN, which PedalBalanceViewModel treats as a change even when they
            // already hold NaN.
            LeftPedalBalance.Value = RightPedalBalance.Value = double.NaN;
        }

        private void OnAdvanceDataReceived(dravivioDevice device, bool isLeft, dravivioPedalDataPacket packet)
        {
            AdvancedPedalDataSupported = true;
            // The first advanced packet marks the data as supported, but it is only shown when
            // SetData granted access. Packets without access are dropped and no plot is updated.
            ShowAdvancedPedalData = _hasAdvancedPedalDataAccess;
            if (!ShowAdvancedPedalData)
                return;
            (isLeft ? LeftPedalPlot : RightPedalPlot).SetData(packet);
        }

        private void MemberSubscribe()
        {
            if (_member == null)
                return;
            _member.ValueChanged += OnValueChanged;
            // Only a local user raises advanced pedal packets, so other members give balance data
            // only.
            if (_member is dravivioITrainingLocalUser localUser)
                localUser.OnAdvanceDataReceived += OnAdvanceDataReceived;
        }

        private void MemberUnsubscribe()
        {
            if (_member == null)
                return;
            _member.ValueChanged -= OnValueChanged;
            if (_member is dravivioITrainingLocalUser localUser)
                localUser.OnAdvanceDataReceived -= OnAdvanceDataReceived;
        }

        private void RegisterHotkeys()
        {
            // Hotkeys need the window that hosts the view; without one, none are registered and
            // ChangePlotStyle can still be called directly.
            var window = (GetView() as DependencyObject).GetWindow();
            if (window == null)
                return;

            _hotkeys = new WindowHotkeys(window);
            // NumPad0 and B both cycle the plot style.
            _hotkeys.Register(Keys.NumPad0, ChangePlotStyle);
            _hotkeys.Register(Keys.B, ChangePlotStyle);
        }

        private void DisposeHotkeys()
        {
            if (_hotkeys == null)
                return;
            _hotkeys.Dispose();
            // Clearing the field makes a second unload do nothing.
            _hotkeys = null;
        }

        private bool CheckStopwatch(Stopwatch sw)
        {
            // Locking on the stopwatch keeps the elapsed check and the reset together for callers
            // on other threads. Under five seconds it returns true; at 6 seconds it resets the
            // stopwatch, which stops it and sets it back to zero, and returns false.
            lock (sw)
            {
                if (sw.Elapsed < NON_ACTIVITY_TIMEOUT)
                    return true;
                sw.Reset();
                return false;
            }
        }
    }
}
