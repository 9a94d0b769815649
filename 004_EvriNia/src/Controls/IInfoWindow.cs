/*
 * Contract for an info window with content, a progress flag, and closing with or without a result.
 */
using System;

namespace EvriNia.Controls
{
    public interface IInfoWindow
    {
        object MainContent { get; set; }
        bool ProgressVisible { get; set; }

        event EventHandler Closed;

        void Close();
        void CloseWithResult(object result);
    }
}
