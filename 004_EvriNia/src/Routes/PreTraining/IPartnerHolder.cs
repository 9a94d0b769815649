/*
 * Exposes a partner through GetPartner, typed only as object.
 */
namespace EvriNia.Routes.PreTraining
{
    public interface IPartnerHolder
    {
        object GetPartner();
    }
}
