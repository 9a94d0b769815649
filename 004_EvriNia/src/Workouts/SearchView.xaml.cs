using System;
using EvriNia.Main;
using EvriNia.Controls;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Properties;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Markup;
using System.Diagnostics;
using System.Windows.Media.Animation;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Interaction logic for SearchView.xaml
    /// </summary>
    public class SearchView : UserControl, IHasMainWindowConfig, IHasRightBar, IComponentConnector
    {
        private readonly FrameworkElement _rightBar = null;
        private readonly MainWindowConfig _mainWindowConfig;
        internal VTToggleSwitchButton ViewMode;
        private bool _contentLoaded;

        public SearchView()
        {
            InitializeComponent();
        }

        public SearchView(alroVel.Workout.dravivioWorkoutFindRequest request, FrameworkElement searchBar)
        {
            _rightBar = searchBar;
            var config = new MainWindowConfig();
            config.ScrollBarConfig.HorizontalScrollBar = false;
            _mainWindowConfig = config;
            this.InitializeComponent();
            this.BindModel(new SearchViewModel(request));
        }

        public FrameworkElement RightBar
        {
            get { return _rightBar; }
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _mainWindowConfig; }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Sydenor;component/workouts/searchview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                this.ViewMode = (VTToggleSwitchButton)target;
                return;
            }
            this._contentLoaded = true;
        }
    }
}
