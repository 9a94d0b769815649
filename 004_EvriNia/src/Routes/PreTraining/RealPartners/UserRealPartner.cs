/*
 * Wraps a user as a real partner without any view. GetPartner returns the wrapper itself, and
 * Screen is always ScreenInfo.Selected, whereas RealPartnerViewModel picks a screen that has not
 * yet been selected.
 */
using alroVel.User;
using EvriNia.Helper;

namespace EvriNia.Routes.PreTraining.RealPartners
{
        public class UserRealPartner : IPartnerHolder, IRealPartner
        {
                dravivioUser _user;


                public UserRealPartner(dravivioUser user)
                {
                        _user = user;
                }

                public dravivioUser User
                {
                        get { return _user; }
                }

                public ScreenInfo Screen
                {
                        get { return ScreenInfo.Selected; }
                }

                public object GetPartner()
                {
                        return this;
                }

        }


}
