/*
 * Presents power and work figures for an activity detail page. Subscribe registers with the event
 * aggregator and publishes a "power" content request, and a SetPowerWorkMessage then fills the
 * properties. Most values are copied, while watts per kilogram and the per-hour energy figure are
 * derived here. Every setter raises a change notification by string name.
 */
using Caliburn.Micro;
using alroVel.Activity;
using System;
using System.Windows.Controls;
using EvriNia.Properties;

namespace EvriNia.Activities.Detail
{
    public class PowerWorkViewModel : ViewAware, IHandle<SetPowerWorkMessage>
    {
        private float _avgPower;
        private float _maxPower;
        private double _normPower;
        private float _avgwpkg;
        private float _maxwpkg;
        private TimeSpan _zeroWtime;
        private float _zeroWpercent;
        private double _work;
        private double _khPerHr;
        private double _if;
        private double _tss;

        /// <summary>
        /// Taken from the IoC container in the constructor, so the container must be configured
        /// before creation.
        /// </summary>
        private readonly IEventAggregator messenger;

        public PowerWorkViewModel()
        {
            this.messenger = IoC.Get<IEventAggregator>();
        }

        public float AveragePower
        {
            get { return _avgPower; }
            set
            {
                _avgPower = value;
                this.NotifyOfPropertyChange("AveragePower");
            }
        }
        public float MaximumPower
        {
            get { return _maxPower; }
            set
            {
                _maxPower = value;
                this.NotifyOfPropertyChange("MaximumPower");
            }
        }
        public double NormalizedPower
        {
            get { return _normPower; }
            set
            {
                _normPower = value;
                this.NotifyOfPropertyChange("NormalizedPower");
            }
        }

        public float AverageWperkg
        {
            get { return _avgwpkg; }
            set
            {
                _avgwpkg = value;
                this.NotifyOfPropertyChange("AverageWperkg");
            }
        }

        public float MaximumWperkg
        {
            get { return _maxwpkg; }
            set
            {
                _maxwpkg = value;
                this.NotifyOfPropertyChange("MaximumWperkg");
            }
        }

        public TimeSpan ZeroWattsTime
        {
            get { return _zeroWtime; }
            set
            {
                _zeroWtime = value;
                this.NotifyOfPropertyChange("ZeroWattsTime");
            }
        }

        public float ZeroWattsPercent
        {
            get { return _zeroWpercent; }
            set
            {
                _zeroWpercent = value;
                this.NotifyOfPropertyChange("ZeroWattsPercent");
            }
        }

        public double Work
        {
            get { return _work; }
            set
            {
                _work = value;
                this.NotifyOfPropertyChange("Work");
            }
        }

        public double KjPerHr
        {
            get { return _khPerHr; }
            set
            {
                _khPerHr = value;
                this.NotifyOfPropertyChange("KjPerHr");
            }
        }

        public double IF
        {
            get { return _if; }
            set
            {
                _if = value;
                this.NotifyOfPropertyChange("IF");
            }
        }

        public double TSS
        {
            get { return _tss; }
            set
            {
                _tss = value;
                this.NotifyOfPropertyChange("TSS");
            }
        }

        /// <summary>
        /// Registering first lets a reply to the "power" request reach this instance; Unsubscribe
        /// must be called to stop handling later messages.
        /// </summary>
        public void Subscribe()
        {
            this.messenger.Subscribe(this);
            this.messenger.PublishOnUIThread(new RequestContentMessage("power"));
        }

        public void Unsubscribe()
        {
            this.messenger.Unsubscribe(this);
        }

        public void Handle(SetPowerWorkMessage message)
        {
            // Assigning through the properties rather than the fields raises the notifications the
            // view depends on, and the derived values below read back these just-set properties.
            this.AveragePower = message.AveragePower;
            this.MaximumPower = message.MaximumPower;
            this.NormalizedPower = message.NormalizedPower;

            var userWeight = message.UserWeight;

            // Values per kilogram divide by the weight in the message: 250 W at 75 kg gives about
            // 3.33. A weight of 0 gives infinity, or NaN for 0 W, because float division does not
            // throw.
            this.AverageWperkg = this.AveragePower / userWeight;
            this.MaximumWperkg = this.MaximumPower / userWeight;

            this.ZeroWattsTime = message.ZeroWattsTime;
            this.ZeroWattsPercent = message.ZeroWattsPercent;

            this.Work = message.Work;

            // Average watts times 3.6 gives kilojoules per hour, since 1 W is 1 J/s, which is 3600
            // J or 3.6 kJ an hour; 200 W gives 720. The result comes from the average power, not
            // from Work.
            this.KjPerHr = this.AveragePower * 3.6;

            this.IF = message.IF;
            this.TSS = message.TSS;
        }
    }
}
