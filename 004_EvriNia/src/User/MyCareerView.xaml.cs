/*
 * Code-behind for the career page, whose window config asks for the horizontal scroll bar to be
 * turned off.
 */
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.User
{
    /// <summary>
    /// Interaction logic for MyCareerView.xaml
    /// </summary>
    public partial class MyCareerView : UserControl, IHasMainWindowConfig
    {

        public MyCareerView()
        {
            InitializeComponent();
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return new MainWindowConfig { ScrollBarConfig = { HorizontalScrollBar = false } }; }
        }
    }
}
