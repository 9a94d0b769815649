/*
 * Builds a fixed set of partner-selection slots for pre-training and checks the chosen real
 * partners before a ride starts. The constructor makes partnersCount slots through the factory and
 * gives each one the same candidate list: the local user wrapped as a real partner first, then
 * every slot. Each slot's "PartnerViewModel" change is passed on as a change of Partners, and
 * DoUnload detaches those handlers. GetSelectedPartners gathers the non-null picks, while
 * CheckRealPartners reports the first duplicate user, screen clash or missing trainer through
 * NotificationError and returns false.
 */
using alroVel.User;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvriNia.Routes.PreTraining.RealPartners;

namespace EvriNia.Routes.PreTraining
{
    /// <summary>
    /// Interaction logic for PartnerGoalListView.xaml
    /// </summary>
    public partial class PartnerGoalListView : UserControl
    {
        public PartnerGoalListView()
        {
            InitializeComponent();
        }
    }

    public class PartnerGoalListViewModel : ViewModelBase
    {
        /// <summary>
        /// Its Id seeds the duplicate check in CheckRealPartners, and it is wrapped as the first
        /// candidate offered to every slot.
        /// </summary>
        private readonly dravivioUser _user;
        private readonly PartnerGoalSelectViewModel[] _partners;

        /// <summary>
        /// creatorFunc is called once per slot, so partnersCount 3 gives three separate view
        /// models; 0 gives an empty Partners array and an empty selection.
        /// </summary>
        public PartnerGoalListViewModel(dravivioUser user, int partnersCount, Func<PartnerGoalSelectViewModel> creatorFunc)
        {
            _user = user;

            _partners = new PartnerGoalSelectViewModel[partnersCount];
            for (int i = 0; i < _partners.Length; i++)
            {
                _partners[i] = creatorFunc();
                _partners[i].PropertyChanged += PartnerGoalListViewModel_PropertyChanged;
            }

            // The capacity is one larger than the slot count because the local user goes in front
            // of the slots.
            var partnersAndSelf = new List<IPartnerHolder>(_partners.Length + 1);
            partnersAndSelf.Add(new UserRealPartner(user));
            partnersAndSelf.AddRange(_partners);

            // Every slot gets the same list instance, and that list includes the slots themselves.
            foreach (var partner in _partners) partner.SetData(partnersAndSelf);
        }

        private void PartnerGoalListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("PartnerViewModel"))
            {
                // Bindings to Partners are refreshed whenever any one slot's chosen partner
                // changes.
                NotifyOfPropertyChange("Partners");
            }
        }

        public PartnerGoalSelectViewModel[] Partners
        {
            get { return _partners; }
        }

        public List<object> GetSelectedPartners()
        {
            // Order follows the slots, and slots whose GetPartner returns null are dropped, so 3
            // slots with one empty give a list of 2.
            return _partners.Select(pvm => pvm.GetPartner()).Where(p => p != null).ToList();
        }

        protected override void DoUnload()
        {
            base.DoUnload();

            // This undoes each subscription made in the constructor.
            for (int i = 0; i < _partners.Length; i++)
            {
                _partners[i].PropertyChanged -= PartnerGoalListViewModel_PropertyChanged;
            }
        }

        public void SetShowRealPartners(bool show)
        {
            foreach (var realPartnersVm in _partners)
            {
                realPartnersVm.ShowRealPartners = show;
            }
        }

        /// <summary>
        /// Returns true only if every partner passes all checks, so an empty list returns true.
        /// </summary>
        public bool CheckRealPartners(List<IRealPartner> realPartners, bool oneMayShareScreen)
        {
            var userIds = new HashSet<int>();
            var screens = new HashSet<Helper.ScreenInfo>();

            // The local user's Id is added up front, so a partner who is the local user is
            // rejected as a duplicate.
            userIds.Add(_user.Id);
            // The selected screen may hold more than one partner, but every other screen may be
            // used only once.
            var mainScreen = Helper.ScreenInfo.Selected;
            int mainScreenCount = 0;

            foreach (var realPartner in realPartners)
            {
                int userId = realPartner.User.Id;

                if (userIds.Contains(userId))
                {
                    NotificationError(string.Format(Resources.errRealPartnerSameUser, realPartner.User.UserName));
                    return false;
                }
                userIds.Add(userId);

                var screen = realPartner.Screen;
                // With oneMayShareScreen true, a second partner on the selected screen fails; with
                // it false, any number may share that screen.
                if (mainScreen.Equals(screen))
                {
                    mainScreenCount++;
                    if (oneMayShareScreen && mainScreenCount > 1)
                    {
                        NotificationError(string.Format(Resources.errRealPartnerOneMayShareScreen, realPartner.Screen.ToString()));
                        return false;
                    }
                }
                else 
                {
                    if (screens.Contains(screen))
                    {
                        NotificationError(string.Format(Resources.errRealPartnerSameScreen, realPartner.Screen.ToString()));
                        return false;
                    }

                    screens.Add(screen);
                }

                // Check if there is a trainer to display metrics
                if (realPartner.User.DeviceManager == null || realPartner.User.DeviceManager.Trainer == null)
                {
                    NotificationError(string.Format(Resources.errRealPartner, realPartner.User.UserName) + " " + EvriNia.Training.Resources.SelectTrainerFirst);
                    return false;
                }
            }

            return true;
        }
    }
}
