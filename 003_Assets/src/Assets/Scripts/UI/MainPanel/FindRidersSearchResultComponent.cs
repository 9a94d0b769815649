/*
 * Displays one rider search result. FindRidersScript fills in its fields and assigns
 * FollowRiderAction. Follow passes RiderId to that callback, or logs an error if no callback is
 * set. LoadAvatar starts a coroutine that downloads the user's avatar and shows it as a sprite.
 */
using Assets.Scripts.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FindRidersSearchResultScript : MonoBehaviourWithLog {
    public int RiderId;
    public Text RiderName;
    public Text RiderRouteDistance;
    public Text RouteDistanceUnits;
    public Image AvatarBackground;
    public Image RiderAvatar;
    public Image Background;

    public Action<int> FollowRiderAction { private get; set; }

    public void Follow() {
        if (FollowRiderAction == null) {
            logger.Error("Follow rider action not assigned!");
            return;
        }
        logger.Info($"Follow rider id {RiderId}");
        FollowRiderAction(RiderId);
    }

    public void LoadAvatar(int userId) {
        StartCoroutine(DownloadManager.LoadAvatarCoroutine(DownloadManager.GetAvatarUrl(userId), (texture, error) => {
            // If no texture arrives, the avatar image object is deactivated instead of keeping its
            // previous sprite.
            if (texture) {
                RiderAvatar.gameObject.SetActive(true);
                RiderAvatar.sprite = Sprite.Create(texture, new Rect(0.0F, 0.0F, texture.width, texture.height),
                    Vector2.zero);
            } else {
                RiderAvatar.gameObject.SetActive(false);
            }
        }, 1));
    }
}
