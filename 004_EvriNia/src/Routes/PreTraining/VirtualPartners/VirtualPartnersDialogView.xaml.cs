/*
 * Code-behind for the virtual partners dialog that reports, through IHasScrollBarConfig, a
 * configuration with both horizontal and vertical scroll bars turned off.
 */
namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    using System.Windows.Controls;
    using Main;

    /// <summary>
    /// Interaction logic for VirtualPartnersDialogView.xaml
    /// </summary>
    public partial class VirtualPartnersDialogView : UserControl, IHasScrollBarConfig
    {
        private readonly ScrollBarConfig _scrollBarConfig;

        public ScrollBarConfig ScrollBarConfig => _scrollBarConfig;

        public VirtualPartnersDialogView()
        {
            // The configuration is built before InitializeComponent runs.
            _scrollBarConfig = new ScrollBarConfig
            {
                HorizontalScrollBar = false,
                VerticalScrollBar = false
            };

            InitializeComponent();
        }
    }
}
