/*
 * Compares an FTP test result with the logged-in user's FTP. DifferentFTP stays true while the two
 * differ. SetFTP copies the new value into the user, saves it and recomputes the flag, so the flag
 * turns false after a successful set.
 */
using alroVel.Activity;
using alroVel.User;
using Caliburn.Micro;

namespace EvriNia.Activities.Detail
{
    public class FtpTestResultViewModel : PropertyChangedBase
    {
        private readonly dravivioUser _user;

        private bool _differentFTP;

        public FtpTestResultViewModel(dravivioActivityFTPResult ftpResult)
        {
            // The user is read once and kept, so later changes to LoggedUser are not seen here.
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            
            FTPResult = ftpResult;
            RefreshDifferentFTP();
        }

        public dravivioActivityFTPResult FTPResult { get; private set; }

        public bool DifferentFTP {
            get { return _differentFTP; }
            set {
                _differentFTP = value;
                NotifyOfPropertyChange("DifferentFTP");
            }
        }

        public void SetFTP()
        {
            _user.FTP = FTPResult.NewValue;
            _user.Save();
            RefreshDifferentFTP();
        }

        private void RefreshDifferentFTP()
        {
            DifferentFTP = _user.FTP != FTPResult.NewValue;
        }
    }
}
