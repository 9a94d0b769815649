using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvriNia.Controls
{
    /// <summary>An on/off switch.</summary>
    public class VTToggleSwitchButton : ToggleButton
    {
    }

    /// <summary>A text box for a search text.</summary>
    public class VTAutoCompleteTextBox : TextBox
    {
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
