/*
 * String keys for the theme's brushes, colors and font sizes, so code can look resources up by
 * constant instead of repeating literals. Each constant's value equals its name, so the resource
 * dictionary must define entries under exactly these keys.
 */
namespace EvriNia.Themes
{
    public static class ThemeKeys
    {
        public const string VTWhiteBrush = "VTWhiteBrush";
        public const string VTBlackBrush = "VTBlackBrush";
        public const string VTBlueBrush = "VTBlueBrush";
        public const string VTRedBrush = "VTRedBrush";
        public const string VTYellowBrush = "VTYellowBrush";
        public const string VTGrayBrush = "VTGrayBrush";
        public const string VTLightGrayBrush = "VTLightGrayBrush";
        public const string VTInactiveTabBrush = "VTInactiveTabBrush";
        public const string WindowBackgroundBrush = "WindowBackgroundBrush";
        public const string VTFontBaseBrush = "VTFontBaseBrush";
        public const string VTFontSize = "VTFontSize";
        public const string VTBigFontSize = "VTBigFontSize";
        /// <summary>
        /// Each data series from here down has a Color key and a matching Brush key, and the
        /// resources must supply both.
        /// </summary>
        public const string VTPowerColor = "VTPowerColor";
        public const string VTPowerBrush = "VTPowerBrush";
        public const string VTFTPColor = "VTFTPColor";
        public const string VTFTPBrush = "VTFTPBrush";
        public const string VTSpeedColor = "VTSpeedColor";
        public const string VTSpeedBrush = "VTSpeedBrush";
        public const string VTHeartColor = "VTHeartColor";
        public const string VTHeartBrush = "VTHeartBrush";
        public const string VTCadenceBrush = "VTCadenceBrush";
        public const string VTCadenceColor = "VTCadenceColor";
        public const string VTTimePositionColor = "VTTimePositionColor";
        public const string VTTimePositionBrush = "VTTimePositionBrush";
    }
}
