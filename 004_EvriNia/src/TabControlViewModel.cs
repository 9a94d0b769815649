/*
 * Fills tab contents lazily. On load it finds the view's TabControl named "tabControl", hooks its
 * selection changes and gives the selected tab content from GetTabContent the first time that tab
 * is shown. Tabs that already hold content keep it. SwitchTab selects a tab by name, and that
 * selection fills the tab through the same handler.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvriNia
{
    /// <summary>
    /// A view model of a view with a tab control named "tabControl": a tab gets its content,
    /// <see cref="GetTabContent"/> of the tab's name, when it is first selected.
    /// </summary>
    public abstract class TabControlViewModel : SubscribedViewModelBase
    {
        private TabControl _tabControl;

        protected abstract object GetTabContent(string tabName);

        public void SwitchTab(string tabName)
        {
            // Before load, without a tab control, or with no tab of that name, the selection stays
            // as it is.
            var tabItem = _tabControl?.Items.OfType<TabItem>().FirstOrDefault(t => t.Name == tabName);
            if (tabItem != null)
                _tabControl.SelectedItem = tabItem;
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            _tabControl = (GetView() as FrameworkElement)?.FindName("tabControl") as TabControl;
            if (_tabControl == null)
                return;
            _tabControl.SelectionChanged += TabControl_SelectionChanged;
            FillSelectedTab();
        }

        protected override void DoUnload()
        {
            if (_tabControl != null)
                _tabControl.SelectionChanged -= TabControl_SelectionChanged;
            base.DoUnload();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested inside the tabs, such as list or
            // combo boxes; only the tab control's own changes fill a tab.
            if (e.OriginalSource == _tabControl)
                FillSelectedTab();
        }

        private void FillSelectedTab()
        {
            var tabItem = _tabControl.SelectedItem as TabItem;
            if (tabItem != null && tabItem.Content == null)
                tabItem.Content = GetTabContent(tabItem.Name);
        }
    }
}
