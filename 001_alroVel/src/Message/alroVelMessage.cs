/*
 * Wraps a piece of user-facing text together with a severity level and a flag that says whether
 * the text is HTML. Instances come only from the static factories, because the constructor is
 * private and the properties cannot be changed after construction. The second class only holds
 * constant support-page URL strings.
 */
namespace alroVel.Message
{
    public class alroVelMessage
    {
        public static alroVelMessage Create(alroVelMessageLevel level, string message)
        {
            return new alroVelMessage(level, message);
        }

        /// <summary>
        /// The text is passed through unchanged and only marked as HTML, so the caller must supply
        /// markup that is already valid.
        /// </summary>
        public static alroVelMessage CreateHtml(alroVelMessageLevel level, string message)
        {
            return new alroVelMessage(level, message, true);
        }

        /// <summary>
        /// The link markup from StringHelper.HtmlMoreHereLink is appended after a single space, so
        /// the result always carries the HTML flag.
        /// </summary>
        public static alroVelMessage CreateWithLink(alroVelMessageLevel level, string message, string uri)
        {
            message = message + " " + StringHelper.HtmlMoreHereLink(uri);
            return new alroVelMessage(level, message, true);
        }

        /// <summary>
        /// The constructor is private, so the factories are the only way to build a message; html
        /// defaults to false, which makes Create produce plain text.
        /// </summary>
        private alroVelMessage(alroVelMessageLevel level, string message, bool html = false)
        {
            Level = level;
            Message = message;
            Html = html;
        }

        public alroVelMessageLevel Level { get; private set; }
        public string Message { get; private set; }
        public bool Html { get; private set; }

        /// <summary>
        /// The Html flag is left out, so plain and HTML messages with the same level and text look
        /// the same here.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Level: {0}, message: {1}", Level, Message);
        }

    }

    /// <summary>
    /// Each constant is a fixed support-page URL string that can be used with CreateWithLink.
    /// </summary>
    public class dravivioSupportLinks
    {
        public const string EDITOR_URL = "https://support-links.example/create-route";
        public const string ROUTES_RLV_URL = "https://support-links.example/rlv-routes";
        public const string FTP_TEST_URL = "https://support-links.example/ftp-howitworks";
        public const string MULTIRIDE_URL = "https://support-links.example/desktop-multiride";
        public const string TP_WOD_URL = "https://support-links.example/tp-wod";
        public const string DEVICE_CONNECTION_URL = "https://support-links.example/desktop-connection";
        public const string WIN_BLE_URL = "https://support-links.example/ble-winble";
        public const string WIN_BLE_TRANSFORMATION_URL = "https://support-links.example/win-ble-transformation";
        public const string WMI_BROKEN_URL = "https://support-links.example/desktop-wmibroken";
        public const string FILE_PERMISSIONS_URL = "https://support-links.example/desktop-permission";
        public const string FAQS_URL = "https://support-links.example/faq";
        public const string EXCLUDED_USERS_URL = "https://support-links.example/excluded-users";
        public const string VIDEO_TROUBLESHOOTING = "http://support-links.example/desktop-video";
    }
}
