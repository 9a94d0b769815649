/*
 * Code-behind that only loads the real partner view's XAML layout.
 */
namespace EvriNia.Routes.PreTraining.RealPartners
{
        public partial class RealPartnerView
        {
                public RealPartnerView()
                {
                        InitializeComponent();
                }
        }
}
