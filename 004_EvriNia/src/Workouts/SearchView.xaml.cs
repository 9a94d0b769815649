/*
 * Code-behind for the search results view. The request constructor keeps the given search bar
 * element to expose as RightBar, builds a MainWindowConfig with the horizontal scroll bar off, and
 * binds a new SearchViewModel, which starts searching at once. The parameterless constructor
 * leaves both RightBar and MainWindowConfig null.
 */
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
    public partial class SearchView : UserControl, IHasMainWindowConfig, IHasRightBar
    {
        private readonly FrameworkElement _rightBar = null;
        private readonly MainWindowConfig _mainWindowConfig;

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
            // Building SearchViewModel already starts the search with this request.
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
    }
}
