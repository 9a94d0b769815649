/*
 * Builds the list of riders near the main rider and refreshes it every half second. Each refresh
 * first recomputes nearbyRiders: riders within 100 route-distance units of the main rider, at most
 * ten, furthest first, trimmed further on phones. It also sets ShowDetailedInfo and RidersChecked,
 * which NearbyListAnimatorScript reads to choose a view; that animator in turn sets DetailedItems.
 * Depending on DetailedItems, either the detailed list of nearby riders or the mini list of up to
 * 13 riders from the whole field is rendered. Each list keeps its item objects in a dictionary
 * keyed by rider ID, destroys the other view's items, reuses existing items and creates missing
 * ones, and finally orders all items on the canvas by route distance.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Utils.UI;
using AssetPackage;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VTFW.Utils;

namespace Assets.Scripts.UI.NearbyList
{
    public class NearbyListScript : PhoneSizeScalingScript
    {
        /// <summary>
        /// SelectRidersForPhone keeps up to two other riders plus the main rider.
        /// </summary>
        private const int PhoneItemsLimit = 3;

        /// <summary>
        /// Route-distance window around the main rider for the nearby list; also the factor turning
        /// the power-to-FTP ratio into a percentage.
        /// </summary>
        private const float NearbyThreshold = 100.0f;
        private const float ListUpdateInterval = 0.5f;
        /// <summary>
        /// Background alpha values for alternating rows of the detailed list.
        /// </summary>
        private const float detailDarkItemOpacity = 0.25f;
        private const float detailLightItemOpacity = 0.0f;
        private const int itemLimit = 10;
        private const int addedMiniItems = 3;

        public RouteTrainingController trainingController;
        public SettingsController settings;

        public GameObject nearbyRiderPrefab;
        public GameObject nearbyRiderSmallPrefab;
        public GameObject nearbyRiderSmallMainRiderPrefab;

        public Canvas nearbyRidersCanvas;

        bool detailedItems;

        private List<IRouteRider> nearbyRiders = new List<IRouteRider>();

        /// <summary>
        /// Item objects per view keyed by rider ID; they are reused across updates and destroyed
        /// when a rider leaves the list or the view switches.
        /// </summary>
        Dictionary<int, GameObject> displayedDetailViews = new Dictionary<int, GameObject>();
        Dictionary<int, GameObject> displayedMiniViews = new Dictionary<int, GameObject>();

        /// <summary>
        /// True when nearbyRiders holds more than one entry; since the main rider is always among
        /// them, this means another rider is in range.
        /// </summary>
        public bool ShowDetailedInfo
        {
            get; private set;
        }

        public bool RidersChecked
        {
            get; private set;
        }

        public bool DetailedItems
        {
            get { return detailedItems; }
            set
            {
                logger.Info("NearbyList view changed, now showing " + (value ? "detailed" : "mini") + " view");

                detailedItems = value;
            }
        }

        /// <summary>
        /// Destroys the item objects of both views.
        /// </summary>
        public void Destroy()
        {
            foreach (int i in displayedDetailViews.Keys)
            {
                Destroy(displayedDetailViews[i].gameObject);
            }

            foreach (int i in displayedMiniViews.Keys)
            {
                Destroy(displayedMiniViews[i].gameObject);
            }
        }

        protected override void Start()
        {
            base.Start();

            // UpdateList runs immediately and then every 0.5 s.
            InvokeRepeating(nameof(UpdateList), 0, ListUpdateInterval);
        }

        void UpdateList()
        {
            // Until a main rider exists nothing is computed, so RidersChecked stays false and the
            // animator does nothing.
            if (trainingController.MainRider == null)
                return;

            // This runs before the phone and visibility checks, so ShowDetailedInfo stays current
            // even while the list is hidden.
            CheckNearbyRiders();

            // On a phone, the list is hidden and left unchanged while the statistics page is open.
            if (phoneSize && trainingController.trainingPagerController.GetCurrentPage() == TrainingPagerController.Page.Statistics)
            {
                if (gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(false);
                }

                return;
            }

            // The whole list is hidden when the main rider is the only rider.
            if (!CheckVisibility())
                return;

            if (DetailedItems)
            {
                UpdateDetailedList();

                return;
            }

            UpdateMiniList();            
        }

        void UpdateDetailedList()
        {
            // Detail items are removed only while more than two are displayed (see
            // CheckRemoveRider); all mini items are destroyed.
            CheckRemoveRiders(displayedDetailViews, nearbyRiders, true);
            RemoveRiders(ref displayedMiniViews);

            foreach (IRouteRider rider in nearbyRiders)
            {
                GameObject o = displayedDetailViews.ContainsKey(rider.ID) ? displayedDetailViews[rider.ID] : Instantiate(nearbyRiderPrefab, nearbyRidersCanvas.transform);         
                NearbyRiderDetailItem script = o.GetComponent<NearbyRiderDetailItem>();

                script.RouteDistance = rider.RouteDistance;

                script.RiderName.text = rider.Name;
                script.RiderImage.color = rider.Color;

                Color bgColor = script.BackgroundImage.color;

                if (rider.ID != trainingController.MainRider.ID)
                {
                    // Shading alternates by position in nearbyRiders, which is sorted furthest
                    // first: indexes 1 and 3 get alpha 0.25, indexes 0 and 2 stay transparent.
                    bgColor.a = nearbyRiders.IndexOf(rider) % 2 == 1 ? detailDarkItemOpacity : detailLightItemOpacity;

                    SetDistanceDifference(script, rider.RouteDistance);

                    SetAvatar(script, rider.AvatarURL);
                }
                else
                {
                    // The main rider's row is highlighted blue and hides the distance difference,
                    // since it would always be zero.
                    bgColor = VTColor.Blue;
                    script.RiderImage.color = rider.Color;

                    SetAvatar(script, rider.AvatarURL);

                    script.RiderDistanceDifference.gameObject.SetActive(false);
                    script.Units.gameObject.SetActive(false);

                    // GetComponentInChildren also checks the item object itself, so the first
                    // Image found takes the highlight colour.
                    o.GetComponentInChildren<Image>().color = bgColor;
                }

                script.BackgroundImage.color = bgColor;

                // Power is shown as a percentage of FTP: 250 W with FTP 200 gives 1.25 × 100 =
                // 125; without a power sample or with FTP 0 the text is N/A.
                double power = rider.GetCurrentValue(SampleType.Power, out bool set);
                float per = ((float)power / rider.FTP) * NearbyThreshold;
                script.RiderFTP.text = set && rider.FTP != 0 ? per.ToString("0") : "N/A";

                if (!displayedDetailViews.ContainsKey(rider.ID))
                {
                    displayedDetailViews.Add(rider.ID, o);
                }
            }
            
            // Reorders all items on the canvas by route distance.
            SortItems();
        }

        void SetAvatar(NearbyRiderDetailItem script, string avatarUrl)
        {
            // The state stored on the item allows one download per item; later updates neither
            // restart nor retry it, whether it succeeded or failed.
            if (script.AvatarState == NearbyRiderDetailItem.AvatarDownloadState.NotStarted)
            {
                script.AvatarState = NearbyRiderDetailItem.AvatarDownloadState.Loading;
                StartCoroutine(DownloadManager.LoadAvatarCoroutine(avatarUrl, (texture, error) =>
                {
                    // Avatar is checked before use; when it is absent only the download state is
                    // recorded.
                    if (texture)
                    {
                        if (script.Avatar != null)
                        {
                            script.Avatar.gameObject.SetActive(true);
                            script.Avatar.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
                        }
                        script.AvatarState = NearbyRiderDetailItem.AvatarDownloadState.Succeed;
                    }
                    else
                    {
                        if (script.Avatar != null)
                        {
                            script.Avatar.gameObject.SetActive(false);
                        }
                        script.AvatarState = NearbyRiderDetailItem.AvatarDownloadState.Failed;
                    }
                }, 1));
            }
        }

        void SetDistanceDifference(NearbyRiderItem script, double riderDistance)
        {
            // The difference is the main rider's distance minus this rider's: main at 500 and
            // rider at 450 gives 50. Element 0 is used as the value text and element 1 as the unit
            // text.
            string[] formattedDistance = VTUnits.FormatDistanceParts(trainingController.MainRider.RouteDistance - riderDistance, settings.Settings.UnitSystem);

            if (script.RiderDistanceDifference != null)
            {
                script.RiderDistanceDifference.text = formattedDistance[0];
            }

            if (script.Units != null)
            {
                script.Units.text = formattedDistance[1];
            }
        }

        void UpdateMiniList()
        {
            // The mini view starts by destroying all detail items.
            RemoveRiders(ref displayedDetailViews);

            List<IRouteRider> riders = trainingController.GetAllRiders().Values.ToList();

            // With more than 13 riders, the 13 closest to the main rider are kept and re-sorted
            // furthest first; the main rider, at distance 0, is always among them.
            if (riders.Count > 13)
            {
                riders = riders.OrderBy(r => Mathf.Abs(trainingController.MainRider.RouteDistance - r.RouteDistance)).Take(13).OrderByDescending(r => r.RouteDistance).ToList();
            }

            if (phoneSize && riders.Count > PhoneItemsLimit)
            {
                riders = SelectRidersForPhone(riders);
            }

            // Mini items are removed whenever their rider is no longer in the list.
            CheckRemoveRiders(displayedMiniViews, riders);

            foreach (IRouteRider rider in riders)
            {
                // The main rider uses its own prefab, shows no distance difference and colours its
                // first Image with the rider colour.
                bool isMain = rider.ID == trainingController.MainRider.ID; 
                GameObject o = displayedMiniViews.ContainsKey(rider.ID) ? displayedMiniViews[rider.ID] : Instantiate(isMain ? nearbyRiderSmallMainRiderPrefab : nearbyRiderSmallPrefab, nearbyRidersCanvas.transform);
                NearbyRiderItem script = o.GetComponent<NearbyRiderItem>();

                if (!isMain)
                {
                    script.RouteDistance = rider.RouteDistance;

                    SetDistanceDifference(script, rider.RouteDistance);

                    if (script.RiderImage != null)
                    {
                        script.RiderImage.color = rider.Color;
                    }
                }
                else
                {
                    script.RouteDistance = rider.RouteDistance;
                    o.GetComponentInChildren<Image>().color = rider.Color;
                }

                if (!displayedMiniViews.ContainsKey(rider.ID))
                {
                    displayedMiniViews.Add(rider.ID, o);
                }
            }

            SortItems();
        }

        void SortItems()
        {
            // GetComponentsInChildren returns the canvas itself and nested children too;
            // everything without an IRiderItem is dropped.
            List<Transform> children = nearbyRidersCanvas.GetComponentsInChildren<Transform>().ToList();
            children.RemoveAll(c => c.GetComponent<IRiderItem>() == null);
            children = children.OrderByDescending(c => c.GetComponent<IRiderItem>().RouteDistance).ToList();

            for (int i = 0; i < children.Count; i++)
            {
                // Sibling index follows descending route distance, so the rider furthest along the
                // route is placed first.
                children[i].SetSiblingIndex(i);
            }
        }

        void CheckNearbyRiders()
        {
            IDictionary<int, IRouteRider> allRiders = trainingController.GetAllRiders();

            // With no riders, nearbyRiders keeps its previous content because the clear below is
            // skipped.
            if (allRiders.Count == 0)
                return;

            nearbyRiders.Clear();

            float mainDistance = allRiders[trainingController.MainRider.ID].RouteDistance;

            foreach (int key in allRiders.Keys)
            {
                // Strictly closer than the threshold counts; the main rider, at difference 0,
                // always qualifies.
                if (Mathf.Abs(allRiders[key].RouteDistance - mainDistance) < NearbyThreshold)
                {
                    nearbyRiders.Add(allRiders[key]);
                }
            }

            if (nearbyRiders.Count > itemLimit)
            {
                // Over ten nearby riders, only the ten closest to the main rider are kept.
                nearbyRiders = nearbyRiders.OrderBy(r => Mathf.Abs(trainingController.MainRider.RouteDistance - r.RouteDistance)).Take(itemLimit).ToList();
            }

            // Furthest first; the detailed list's alternating shading depends on this order.
            nearbyRiders = nearbyRiders.OrderByDescending(r => r.RouteDistance).ToList();

            if (phoneSize && nearbyRiders.Count > PhoneItemsLimit)
            {
                nearbyRiders = SelectRidersForPhone(nearbyRiders);
            }

            ShowDetailedInfo = nearbyRiders.Count > 1;

            // Tells the animator that a first result is ready.
            RidersChecked = true;
        }

        bool CheckVisibility()
        {
            // Visible only when the session has more than one rider.
            bool visible = trainingController.GetAllRiders().Count > 1;
            gameObject.SetActive(visible);
            return visible;
        }

        void RemoveRiders(ref Dictionary<int, GameObject> ridersList)
        {
            if (ridersList.Count == 0)
                return;

            // Keys are copied first because a dictionary cannot change while it is being
            // enumerated.
            foreach (int key in new List<int>(ridersList.Keys))
            {
                logger.Info($"removing rider key {key}");
                Destroy(ridersList[key]);
                ridersList.Remove(key);
            }
        }

        void CheckRemoveRiders(Dictionary<int, GameObject> objects, List<IRouteRider> riders, bool nearby = false)
        {
            if (trainingController.MainRider == null)
                return;

            // Keys are collected before removal for the same enumeration reason.
            List<int> toRemove = new List<int>();

            foreach (int key in objects.Keys)
            {
                if (CheckRemoveRider(key, riders, nearby))
                {
                    logger.Info($"rider id {key} will be removed, nearby={nearby}");
                    toRemove.Add(key);
                }
            }

            foreach (int i in toRemove)
            {
                Destroy(objects[i]);
                objects.Remove(i);
            }
        }

        bool CheckRemoveRider(int key, List<IRouteRider> riders, bool nearby)
        {
            float mainDistance = trainingController.MainRider.RouteDistance;
                        
            if (!nearby)
            {
                // Mini items go as soon as their rider is missing from the list.
                return !riders.Any(r => r.ID == key);
            }

            // Detail items go only while more than two are displayed, so with two or fewer, stale
            // items stay.
            return !riders.Any(r => r.ID == key) && displayedDetailViews.Count > 2;
        }
        
        /// <summary>
        /// Takes up to two riders ahead (at or past the main rider), nearest first, and up to two
        /// behind, nearest first. If one side is empty, the other side is used. If the nearest
        /// rider behind is farther away than the second rider ahead and two are ahead, both riders
        /// ahead are used, and the same rule applies the other way round. Otherwise one rider from
        /// each side is used. Example: main at 1000 with riders ahead at 1005 and 1020 and one
        /// behind at 950: since 50 &gt; 20, the two riders ahead are kept. The main rider is always
        /// appended last.
        /// </summary>
        List<IRouteRider> SelectRidersForPhone(List<IRouteRider> riders)
        {
            List<IRouteRider> selectedRiders = new List<IRouteRider>();

            float refDistance = trainingController.MainRider.RouteDistance;
            List<IRouteRider> listUp = riders.Where(r => r.RouteDistance >= refDistance && r.ID != trainingController.MainRider.ID).OrderBy(r => r.RouteDistance).Take(2).ToList();
            List<IRouteRider> listDown = riders.Where(r => r.RouteDistance < refDistance && r.ID != trainingController.MainRider.ID).OrderByDescending(r => r.RouteDistance).Take(2).ToList();
            
            if (listUp.Count == 0)
            {
                selectedRiders = listDown;
            } 
            else if (listDown.Count == 0)
            {
                selectedRiders = listUp;
            }
            else if (Mathf.Abs(refDistance - listDown.First().RouteDistance) > Mathf.Abs(refDistance - listUp.Last().RouteDistance) && listUp.Count == 2)
            {
                selectedRiders = listUp;
            }
            else if (Mathf.Abs(refDistance - listUp.First().RouteDistance) > Mathf.Abs(refDistance - listDown.Last().RouteDistance) && listDown.Count == 2)
            {
                selectedRiders = listDown;
            } 
            else
            {
                selectedRiders = new List<IRouteRider>();
                selectedRiders.Add(listUp.First());
                selectedRiders.Add(listDown.First());
            }
            selectedRiders.Add(trainingController.MainRider);
            return selectedRiders;
        }

        public override void SetPhoneSize()
        {
            phoneSize = true;
            // Phone mode is also passed to the animator on the same object.
            GetComponent<NearbyListAnimatorScript>().SetPhoneSize();
        }
    }
}
