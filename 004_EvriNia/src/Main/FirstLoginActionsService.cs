/*
 * Holds one deferred content factory until it is used. SetMainContent stores it, warning when it
 * replaces an earlier one. GetAndResetMainContent runs it once and clears it, returning null if
 * none is set.
 */
using System;
using alroVel;

namespace EvriNia.Main
{
    public class FirstLoginActionsService
    {
        private Func<object> _mainContent;

        public void SetMainContent(Func<object> mainContent)
        {
            Preconditions.CheckNotNull(mainContent);
            if (_mainContent != null)
            {
                dravivioLogger.GetLogger(this).Warn("_mainContent func already set, replacing.");
            }
            _mainContent = mainContent;
        }

        public object GetAndResetMainContent()
        {
            if (_mainContent == null) return null;

            // The factory runs before the field is cleared, so if it throws, the factory stays
            // set.
            var mainContent = _mainContent();
            _mainContent = null;

            return mainContent;
        }
    }
}
