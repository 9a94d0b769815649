/*
 * Shows a five-star rating with an optional "(Nx)" count label, and lets the user pick a rating by
 * clicking a star. Dependency properties drive three refresh helpers: Rating recolours the stars,
 * DrawOutline sets their stroke, and RatingCount shows or hides the label. Change callbacks call
 * those helpers, and the Loaded handler runs all three once so that default values are drawn too.
 * A click sets Rating from the clicked star's position and then raises the bubbling RatingSet
 * event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvriNia.Routes
{
    public partial class RatingPanel : UserControl
    {
        /// <summary>
        /// Default fill for selected stars, one static instance shared by every panel that does not
        /// set its own ActiveBrush.
        /// </summary>
        public static readonly SolidColorBrush DefaultActiveBrush =
            new SolidColorBrush() {Color = Color.FromArgb(255, 156, 190, 31)};

        /// <summary>
        /// Default fill for unselected stars, shared like DefaultActiveBrush.
        /// </summary>
        public static readonly SolidColorBrush DefaultInactiveBrush =
            new SolidColorBrush() {Color = Color.FromArgb(255, 154, 154, 154)};

      
        /// <summary>
        /// Defaults to 0, so a panel whose Rating is never set shows every star inactive.
        /// </summary>
        public static readonly DependencyProperty RatingProperty =
            DependencyProperty.Register("Rating", typeof(int), typeof(RatingPanel),
                new PropertyMetadata(RatingChanged));

        /// <summary>
        /// Defaults to null, which keeps the count label collapsed.
        /// </summary>
        public static readonly DependencyProperty RatingCountProperty =
            DependencyProperty.Register("RatingCount", typeof(int?), typeof(RatingPanel),
                new PropertyMetadata(RatingCountChanged));

        public static readonly DependencyProperty DrawOutlineProperty =
            DependencyProperty.Register("DrawOutline", typeof(bool), typeof(RatingPanel),
                new PropertyMetadata(DrawOutlineChanged));

        public static readonly DependencyProperty ActiveBrushProperty =
            DependencyProperty.Register("ActiveBrush", typeof(SolidColorBrush), typeof(RatingPanel),
                new FrameworkPropertyMetadata(DefaultActiveBrush, FrameworkPropertyMetadataOptions.AffectsRender,
                    ActiveChanged));

        public static readonly DependencyProperty InactiveBrushProperty =
            DependencyProperty.Register("InactiveBrush", typeof(SolidColorBrush), typeof(RatingPanel),
                new FrameworkPropertyMetadata(DefaultInactiveBrush, FrameworkPropertyMetadataOptions.AffectsRender,
                    InactiveChanged));

        /// <summary>
        /// Bubbles, so a handler on any ancestor element can react when the user picks a rating.
        /// </summary>
        public static readonly RoutedEvent RatingSetEvent =
            EventManager.RegisterRoutedEvent("RatingSet", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(RatingPanel));

        /// <summary>
        /// Stars in display order; a star's index plus one is the rating it stands for.
        /// </summary>
        private readonly Path[] _stars;

        public RatingPanel()
        {
            InitializeComponent();

            // The order here sets the rating mapping, so swapping entries would change which click
            // gives which value.
            _stars = new[] {Star1, Star2, Star3, Star4, Star5};
            Loaded += RatingPanel_Loaded;
        }

        private static void InactiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ratingPanel = (RatingPanel) d;
            ratingPanel.InactiveBrush = (SolidColorBrush) e.NewValue;
        }

        private static void ActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ratingPanel = (RatingPanel) d;
            ratingPanel.ActiveBrush = (SolidColorBrush) e.NewValue;
        }

        public int Rating
        {
            get { return (int) GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public int? RatingCount
        {
            get { return (int?) GetValue(RatingCountProperty); }
            set { SetValue(RatingCountProperty, value); }
        }

        public bool DrawOutline
        {
            get { return (bool) GetValue(DrawOutlineProperty); }
            set { SetValue(DrawOutlineProperty, value); }
        }

        public SolidColorBrush ActiveBrush
        {
            get { return (SolidColorBrush) GetValue(ActiveBrushProperty); }
            set { SetValue(ActiveBrushProperty, value); }
        }

        public SolidColorBrush InactiveBrush
        {
            get { return (SolidColorBrush) GetValue(InactiveBrushProperty); }
            set { SetValue(InactiveBrushProperty, value); }
        }

        /// <summary>
        /// Change callbacks fire only when a value changes, so defaults would never be drawn
        /// without this pass; running it on Loaded also applies values set before the panel
        /// appeared.
        /// </summary>
        private void RatingPanel_Loaded(object sender, RoutedEventArgs e)
        {
            SetStarsByRating();
            SetStartsByDrawOutline();
            SetLabelByRatingCount();
        }

        private static void RatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ratingPanel = (RatingPanel) d;
            ratingPanel.SetStarsByRating();
        }

        private static void RatingCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ratingPanel = (RatingPanel) d;
            ratingPanel.SetLabelByRatingCount();
        }

        private static void DrawOutlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ratingPanel = (RatingPanel) d;
            ratingPanel.SetStartsByDrawOutline();
        }

        private void SetStarsByRating()
        {
            var rating = Rating;
            var active = ActiveBrush;
            var inactive = InactiveBrush;
            // For Rating 3, stars at index 0 to 2 get the active brush and 3 to 4 the inactive
            // one; 0 or less leaves every star inactive, and more than 5 fills all five.
            for (var i = 0; i < _stars.Length; i++)
                _stars[i].Fill = i < rating ? active : inactive;
        }

        private void SetLabelByRatingCount()
        {
            // Integral values format without decimals, so a count of 12 gives "(12x)".
            var count = (double?) RatingCount;
            if (count.HasValue)
            {
                Count.Text = $"({count.Value}x)";
                Count.Visibility = Visibility.Visible;
            }
            else
            {
                Count.Text = string.Empty;
                // Collapsed rather than hidden, so a missing count takes up no layout space.
                Count.Visibility = Visibility.Collapsed;
            }
        }

        private void SetStartsByDrawOutline()
        {
            // Hides the outline by setting its thickness to 0 rather than removing the stroke.
            double newThickness = DrawOutline ? 1 : 0;
            for (var i = 0; i < _stars.Length; i++)
            {
                _stars[i].StrokeThickness = newThickness;
            }
        }

        /// <summary>
        /// Matches by reference against the five stars, giving 1 for the first and 5 for the last,
        /// and 0 for any other element.
        /// </summary>
        private int GetRatingByStar(Path star)
        {
            for (var i = 0; i < _stars.Length; i++)
            {
                if (_stars[i] == star)
                    return i + 1;
            }

            return 0;
        }

        private void star_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks change nothing unless IsManipulationEnabled is true on this panel.
            if (IsManipulationEnabled)
            {
                // The setter triggers RatingChanged, which repaints the stars before the event
                // below is raised.
                Rating = GetRatingByStar((Path) sender);
                // Raised on every accepted click, even when the clicked star equals the current
                // rating and Rating itself does not change.
                OnRatingSet();
            }
        }

        protected virtual void OnRatingSet()
        {
            RaiseEvent(new RoutedEventArgs(RatingSetEvent));
        }

        /// <summary>
        /// Exposes the routed event as a normal CLR event by forwarding to AddHandler and
        /// RemoveHandler.
        /// </summary>
        public event RoutedEventHandler RatingSet
        {
            add { AddHandler(RatingSetEvent, value); }
            remove { RemoveHandler(RatingSetEvent, value); }
        }
    }
}
