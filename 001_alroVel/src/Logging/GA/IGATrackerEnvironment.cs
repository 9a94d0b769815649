using System;

namespace alroVel.Logging.GA
{
    /// <summary>
    /// Supplies the host details a tracker reads: app name and version, character set, language
    /// code, screen colour depth, and both screen and viewport width and height. All members are
    /// read-only, so implementers decide where each value comes from.
    /// </summary>
    public interface IGATrackerEnvironment
    {
        String AppName
        {
            get;
        }


        String AppVersion
        {
            get;
        }

        String CharacterSet
        {
            get;
        }



        String LanguageCode
        {
            get;
        }

        uint ScreenColorDepth
        {
            get;
        }

        uint ScreenHeight
        {
            get;
        }

        uint ScreenWidth
        {
            get;
        }

        uint ViewportHeight
        {
            get;

        }

        uint ViewportWidth
        {
            get;
        }
    }
}
