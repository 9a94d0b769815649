/*
 * Extends the compact rider item with name, power percentage, background, avatar image and a
 * per-item avatar download state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.NearbyList
{
    public class NearbyRiderDetailItem : NearbyRiderItem
    {
        public Text RiderName;
        public Text RiderFTP;
        public Image BackgroundImage;
        public Image Avatar;

        public AvatarDownloadState AvatarState;

        public enum AvatarDownloadState { NotStarted = 0, Loading, Succeed, Failed }
    }
}
