using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class UIUtils
    {
        private const float ReferenceWidth = 1920f;
        private const float PhoneMaxWidth = 900f;

        // a narrow screen gets the phone layout
        public static bool IsPhone
        {
            get { return Screen.width < PhoneMaxWidth; }
        }

        // screen width to the width the UI is laid out for
        public static float Scale
        {
            get { return Screen.width / ReferenceWidth; }
        }
    }
}
