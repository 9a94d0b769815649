using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvriNia.Controls
{
    /// <summary>An on/off switch.</summary>
    public class VTToggleSwitchButton : ToggleButton
    {
    }

    /// <summary>A text box for a search text: Enter searches for the text.</summary>
    public class VTAutoCompleteTextBox : TextBox
    {
        public delegate void SearchInvokedHandler(string keyword);

        public event SearchInvokedHandler OnSearchInvoked;

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Return)
                OnSearchInvoked?.Invoke(Text);
        }
    }

    /// <summary>A list box of the app's lists.</summary>
    public class VTListBox : ListBox
    {
    }

    /// <summary>A text with an outline, drawn as plain text.</summary>
    public class OutlinedTextBlock : TextBlock
    {
    }

    /// <summary>Shows whether a piece of hardware is connected (its content).</summary>
    public class HWConnectedControl : ContentControl
    {
    }
}
