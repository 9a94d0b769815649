/*
 * Wraps one partner object of any type so it can be returned through IPartnerHolder; the partner
 * is annotated as non-null.
 */
using JetBrains.Annotations;

namespace EvriNia.Routes.PreTraining
{
    public class PartnerHolder : IPartnerHolder
    {
        [NotNull]
        private readonly object _partner;

        public PartnerHolder([NotNull] object partner)
        {
            _partner = partner;
        }

        [NotNull]
        public object GetPartner()
        {
            return _partner;
        }
    }
}
