/*
 * Provides the FTP test right bar actions. StartTest publishes a StartFTPTestMessage on the UI
 * thread for FtpTestViewModel to handle, and ShowMoreInfo opens a help page.
 */
using Caliburn.Micro;
using EvriNia.Settings.Bike;
using EvriNia.Training;

namespace EvriNia.OtherRides
{
    public class FtpTestRightBarViewModel : PretrainingRightBarViewModelBase
    {
        public FtpTestRightBarViewModel(CalibrationButtonViewModel calibrationButton)
        {
        }

        public void StartTest()
        {
            _messenger.PublishOnUIThread(new StartFTPTestMessage());
        }

        public void ShowMoreInfo()
        {
            Helper.OpenUriHelper.Open(@"https://docs.example/ftp-howitworks");
        }
    }
}
