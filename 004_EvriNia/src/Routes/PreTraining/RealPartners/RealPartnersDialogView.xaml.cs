/*
 * Hosts the partner login dialog. After InitializeComponent has created the named child views, the
 * constructor takes the view models bound to this view and to its two embedded views, and wires
 * them together through BuildUp. Scroll bars are turned off in both directions through the exposed
 * IHasScrollBarConfig.
 */
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Login;
using EvriNia.Main;

namespace EvriNia.Routes.PreTraining.RealPartners
{
        /// <summary>
        /// Interaction logic for RealPartnersDialogView.xaml
        /// </summary>
        public partial class RealPartnersDialogView : UserControl, IHasScrollBarConfig

        {
                readonly ScrollBarConfig _scrollBarConfig = new ScrollBarConfig {HorizontalScrollBar = false, VerticalScrollBar = false};

                public RealPartnersDialogView()
                {
                        InitializeComponent();

                        RealPartnersDialogViewModel viewModel = (RealPartnersDialogViewModel)VTBind.GetBindModel(this);

                        viewModel.BuildUp(
                                (UsersOnMachineViewModel)VTBind.GetBindModel(UsersOnMachineView),
                                (LoginViewModel)VTBind.GetBindModel(LoginView)
                        );
                }



                public ScrollBarConfig ScrollBarConfig
                {
                        get { return _scrollBarConfig; }
                }
        }
}
