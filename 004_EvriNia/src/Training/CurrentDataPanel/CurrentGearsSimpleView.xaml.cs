namespace EvriNia.Training.CurrentDataPanel
{
    /// <summary>
    /// The bike's selected gear as a text (of a <see cref="CurrentGearsViewModel"/>).
    /// </summary>
    public partial class CurrentGearsSimpleView
    {
        /// <summary>
        /// Builds only the XAML content of the gear text.
        /// </summary>
        public CurrentGearsSimpleView()
        {
            InitializeComponent();
        }
    }
}
