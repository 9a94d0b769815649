/*
 * Power panel value: current, max and average from the base, plus its zone and the power as a
 * percentage of the rider's FTP, each raising change notifications.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    public class CurrentPowerViewModel : CurrentValueViewModelBase
    {
        private double _ftp;

        public CurrentZoneViewModel Zone { get; } = new CurrentZoneViewModel();

        /// <summary>The current power in % of the rider's FTP.</summary>
        public double FTP
        {
            get { return _ftp; }
            set
            {
                _ftp = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
