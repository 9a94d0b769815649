/*
 * Lets the user pick one training partner, either a virtual partner or a real user, through modal
 * dialogs, and exposes the choice as PartnerViewModel. That choice is also this holder's own
 * IPartnerHolder result. The logged-in user is read once at construction, and real partners
 * require that user's subscription or trial to be valid premium. SetData must supply the list of
 * all partner holders before ShowRealPartnerDialog runs, because that method enumerates it. The
 * list is used to reject a user who is already chosen and to collect the screens of the existing
 * real partners. Turning ShowRealPartners off drops a real partner that is currently selected.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Synchronization;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using alroVel.User.Subscription;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Routes.PreTraining.RealPartners;
using EvriNia.Routes.PreTraining.VirtualPartners;
using EvriNia.User;

namespace EvriNia.Routes.PreTraining
{
    public class PartnerGoalSelectViewModel : ViewModelBase, IPartnerHolder
    {
        /// <summary>
        /// Real partners are offered by default; virtual partners start hidden.
        /// </summary>
        private bool showRealPartners = true;
        private dravivioUser _user;
        private IPartnerHolder _partnerViewModel;
        private bool _showVirtualPartners;
        private IList<IPartnerHolder> _allPartners;

        public PartnerGoalSelectViewModel()
        {
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
        }

        public bool ShowRealPartners
        {
            get => showRealPartners;

            set
            {
                if (showRealPartners == value)
                {
                    return;
                }
                showRealPartners = value;
                NotifyOfPropertyChange(nameof(ShowRealPartners));
                // Only a real partner is dropped when real partners are hidden; a selected virtual
                // partner stays.
                if (!showRealPartners && PartnerViewModel is RealPartnerViewModel)
                {
                    RemovePartner();
                }
            }
        }

        public bool ShowVirtualPartners
        {
            get => _showVirtualPartners;

            // Unlike ShowRealPartners, this setter raises a change on every assignment, even when
            // the value is unchanged.
            set
            {
                _showVirtualPartners = value;
                NotifyOfPropertyChange(nameof(ShowVirtualPartners));
            }
        }

        public IPartnerHolder PartnerViewModel
        {
            get => _partnerViewModel;

            private set
            {
                _partnerViewModel = value;
                NotifyOfPropertyChange(nameof(PartnerViewModel));
            }
        }

        /// <summary>
        /// Delegates to the selected holder, or returns null when nothing has been chosen yet.
        /// </summary>
        public object GetPartner()
        {
            if (_partnerViewModel == null)
            {
                return null;
            }
            return _partnerViewModel.GetPartner();
        }

        /// <summary>
        /// Stores the list reference as given, so later changes to that list are seen by
        /// ShowRealPartnerDialog.
        /// </summary>
        public void SetData(IList<IPartnerHolder> allPartners)
        {
            _allPartners = allPartners;
        }

        public void RemovePartner()
        {
            PartnerViewModel = null;
        }

        public void ShowVirtualPartnerDialog()
        {
            NotificationHide();
            //Show DialogView
            var dialogView = new VirtualPartnersDialogView();

            //Put DialogView into DialogWindow
            var dlg = CreateDialogWindow(1100, 600);
            dlg.Title = Resources.txtVirtualPartner;
            dlg.MainContent = dialogView;
            // A null result means the dialog was closed without a choice, and the current partner
            // is kept.
            var selectedDriver = (VirtualPartnerHolder)dlg.ShowDialogWithResult();
            if (selectedDriver == null)
            {
                return;
            }
            PartnerViewModel = new VirtualPartnerViewModel(selectedDriver);
        }

        public void ShowRealPartnerDialog()
        {
            NotificationHide();
            var subscription = _user.Subscription;
            // Either a valid premium subscription or a valid premium trial is enough; otherwise an
            // error is shown and no dialog opens.
            if (!subscription.IsValidPremium && !subscription.Trial.IsValidPremium)
            {
                NotificationError(Resources.errRealPartnerSubscriptionPremiumRequired);
                return;
            }

            //Show DialogView
            var dialogView = new RealPartnersDialogView();

            //Put DialogView into DialogWindow
            var dlg = CreateDialogWindow(800, 600);
            dlg.Title = Resources.txtRealPartner;
            dlg.MainContent = dialogView;
            var partner = (dravivioUser)dlg.ShowDialogWithResult();
            if (partner == null)
            {
                return;
            }
            // OfType keeps only partners that are IRealPartner, so virtual partners, empty holders
            // and null results drop out.
            var screenInfos = _allPartners.Select(p => p.GetPartner()).OfType<IRealPartner>().ToArray();
            // Picking a user who already rides as a real partner shows an error with that user's
            // name and leaves the selection unchanged.
            if (screenInfos.Any(p => p.User.Id == partner.Id))
            {
                NotificationError(string.Format(Resources.errRealPartnerSameUser, partner.UserName));
                return;
            }
            // The screens of the existing real partners go to the new view model along with the
            // chosen user.
            var screens = screenInfos.Select(p => p.Screen).ToArray();
            PartnerViewModel = new RealPartnerViewModel(partner, screens);
        }

        /// <summary>
        /// The time goal and FTP goal actions currently only clear the notification.
        /// </summary>
        public void ShowTimeGoalDialog()
        {
            NotificationHide();
        }

        public void ShowFTPGoalDialog()
        {
            NotificationHide();
        }

        /// <summary>
        /// Builds an empty InfoWindow of the given size with the shared window background brush;
        /// the caller sets the title and content.
        /// </summary>
        [VisibleForTestOnly]
        internal static InfoWindow CreateDialogWindow(int width, int height)
        {
            return new InfoWindow
            {
                Width = width,
                Height = height,
                Background = UIHelper.GetResource<System.Windows.Media.SolidColorBrush>("WindowBackgroundBrush"),
            };
        }
    }
}
