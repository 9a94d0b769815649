/*
 * Draws Progress as a row of Border cells in progressPanel, rebuilding on Loaded and whenever
 * Progress or Segments changes. Its Loaded handler is added after the base one, so the base
 * computes cell sizes and radii before this rebuild.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Controls
{
	public partial class ProgressControl : ProgressBase
	{
		public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(int), typeof(ProgressControl), new PropertyMetadata(0, OnProgressChanged));

		private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var b = d as ProgressControl;
			b.BuildPanel();    
		}

		public int Progress
		{
			get
			{
				return (int)GetValue(ProgressProperty);
			}
			set
			{
				SetValue(ProgressProperty, value);
			}
		}

		public ProgressControl()
		{
			InitializeComponent();
			Loaded += ProgressControl_Loaded;
		}
		
		void ProgressControl_Loaded(object sender, RoutedEventArgs e)
		{
			BuildPanel();
		}

		protected override void BuildPanel()
		{
			if (progressPanel.Children.Count > 0)
			{
				progressPanel.Children.Clear();
			}

			// With one segment, the cell is lit only when Progress equals 1, and it gets fully
			// rounded corners.
			if(Segments == 1)
			{
				var b = new Border()
				{ 
					Width = CELL_WIDTH, 
					Height = CELL_HEIGHT, 
					Background = Progress == Segments ? activeBrush : inactiveBrush, 
					CornerRadius = bothRadius
				};
				progressPanel.Children.Add(b);
			}
			else
			{
				for (int i=0; i<Segments; i++)
				{
					var b = new Border() { Width = CELL_WIDTH, Height = CELL_HEIGHT, Margin = i == 0 ? new Thickness() : margin };
					// The first Progress cells are lit: with Progress 3 of 5, cells 0 to 2 use
					// activeBrush. Middle cells keep square corners, and all but the first get the
					// left margin.
					b.Background = Progress > i ? activeBrush : inactiveBrush;

					if (i == 0)
					{
						b.CornerRadius = leftRadius;
					}
					else if (i == Segments - 1)
					{
						b.CornerRadius = rightRadius;
					}
					progressPanel.Children.Add(b);
				}
			}
		}
	}
}
