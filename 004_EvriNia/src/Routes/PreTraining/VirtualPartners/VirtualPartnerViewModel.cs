/*
 * Wraps a VirtualPartnerHolder for display, exposing its route record, the user logged in when the
 * wrapper was made, and the record's average speed converted through UnitHelper. GetPartner
 * returns the wrapped holder unchanged for IPartnerHolder callers.
 */
namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    using Caliburn.Micro;
    using alroVel.Route.RouteRecords;
    using alroVel.Training.VirtualPartner;
    using alroVel.User;
    using Helper;

    public class VirtualPartnerViewModel : PropertyChangedBase, IPartnerHolder
    {
        VirtualPartnerHolder _partner;
        dravivioUser _loggedUser;

        public VirtualPartnerViewModel(VirtualPartnerHolder partner)
        {
            // The logged user is read once here, not on each access.
            _loggedUser = Caliburn.Micro.IoC.Get<dravivioUsersManager>(null).LoggedUser;
            _partner = partner;
        }

        public dravivioRouteRecord RouteRecord => _partner.RouteRecord;

        public dravivioUser LoggedUser => _loggedUser;

        public float AverageSpeed
        {
            get
            {
                // Converts the record's stored AverageSpeed through UnitHelper.ConvertMpsToKpmh on
                // every read, without caching.
                return UnitHelper.ConvertMpsToKpmh(RouteRecord.AverageSpeed);

            }
        }

        public object GetPartner()
        {
            return _partner;
        }
    }
}
