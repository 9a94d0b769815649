using System;
using alroVel;

namespace EvriNia.Main.BackendErrors
{
    /// <summary>
    /// The user's text of a backend error: the resource string of the error's key, else the given text.
    /// </summary>
    public static class BackendErrors
    {
        public static string Translate(Exception exception, string defaultText)
        {
            string key = (exception as alroVelException)?.Error?.Key;
            string text = key == null ? null : Resources.ResourceManager.GetString(key, Resources.Culture);
            return text ?? defaultText;
        }
    }
}
