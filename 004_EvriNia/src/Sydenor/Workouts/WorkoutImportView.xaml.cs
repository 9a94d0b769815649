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
    public class WorkoutImportView : UserControl, IHasMainWindowConfig, IComponentConnector
    {
        private MainWindowConfig _config;
        internal Button ChooseFile;
        internal Button ImportWorkout;
        internal Button StartWorkout;
        internal TextBox WorkoutName;
        internal Button ViewMore;
        private bool _contentLoaded;

        public WorkoutImportView()
        {
            _config = new MainWindowConfig { ScrollBarConfig = new ScrollBarConfig { HorizontalScrollBar = false } };
            InitializeComponent();
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _config; }
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Sydenor;component/workouts/workoutimportview.xaml", UriKind.Relative);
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
            switch (connectionId)
            {
                case 1:
                    this.ChooseFile = (Button)target;
                    return;
                case 2:
                    this.ImportWorkout = (Button)target;
                    return;
                case 3:
                    this.StartWorkout = (Button)target;
                    return;
                case 4:
                    this.WorkoutName = (TextBox)target;
                    return;
                case 5:
                    this.ViewMore = (Button)target;
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
