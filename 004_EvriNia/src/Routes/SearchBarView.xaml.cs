/*
 * Code-behind for a search bar view that reports no vertical scroll bar and binds itself to a view
 * model with the map button shown.
 */
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes;

public partial class SearchBarView : IHasScrollBarConfig
{
	private ScrollBarConfig _scrollBarConfig;

	public ScrollBarConfig ScrollBarConfig => _scrollBarConfig;

	public SearchBarView()
	{
		InitializeComponent();
		_scrollBarConfig = new ScrollBarConfig
		{
			VerticalScrollBar = false
		};
		VTBind.BindModel(this, new SearchBarViewModel(showMapButton: true));
	}
}
