using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace EvriNia.Main
{
    /// <summary>
    /// The application's window: menus, the main content with the right bar, the status bar, notifications
    /// and progress, all from <see cref="MainWindowViewModel"/>.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel _model;

        public MainWindow()
        {
            InitializeComponent();
            Application.Current.MainWindow = this;

            _model = IoC.Get<MainWindowViewModel>();
            this.BindModel(_model);
            _model.ScrollBarOffset.PropertyChanged += ScrollBarOffset_PropertyChanged;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _model.Loaded();
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            _model.Drop(e);
        }

        // the view model keeps the main content's scroll offsets (going back restores them)
        private void MainScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _model.ScrollBarOffset.Horizontal = e.HorizontalOffset;
            _model.ScrollBarOffset.Vertical = e.VerticalOffset;
        }

        private void ScrollBarOffset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            mainScroll.ScrollToHorizontalOffset(_model.ScrollBarOffset.Horizontal);
            mainScroll.ScrollToVerticalOffset(_model.ScrollBarOffset.Vertical);
        }
    }
}
