/*
 * Code-behind for the workout import screen: it builds a MainWindowConfig with the horizontal
 * scroll bar disabled and exposes it through IHasMainWindowConfig.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    public partial class WorkoutImportView : UserControl, IHasMainWindowConfig
    {
        private MainWindowConfig _config;

        public WorkoutImportView()
        {
            // The only constructor sets the config before anything else, so MainWindowConfig is
            // non-null after construction.
            _config = new MainWindowConfig { ScrollBarConfig = new ScrollBarConfig { HorizontalScrollBar = false } };
            InitializeComponent();
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _config; }
        }
    }
}
