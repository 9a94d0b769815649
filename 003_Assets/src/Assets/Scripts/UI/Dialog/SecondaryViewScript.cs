/*
 * Moves the map page between the training pager and a separate secondaryView canvas, depending on
 * a settings flag and the pager's current page. While the setting is on, Update acts only when the
 * current page changes. On Video or Statistics, a placeholder takes the map's slot in the pager
 * and the map is stretched over secondaryView. On Map, the map returns to the placeholder's slot
 * and the placeholder is detached. Turning the setting off sends the map back and resets the
 * tracked page, and Start disables the component, so Update runs only once something enables it
 * again.
 */
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;
using static Assets.Scripts.UI.TrainingPagerController;

namespace Assets.Scripts.UI.Dialog
{
    public class SecondaryViewScript : MonoBehaviourWithLog
    {
        /// <summary>
        /// Names Unity gives instantiated prefab copies; GetPlaceholder and MapAddedInPager match
        /// pager children against these exact strings.
        /// </summary>
        private const string PlaceholderGameObjectName = "PlaceholderPrefab(Clone)";
        private const string MapGameObjectName = "MapPage(Clone)";

        public SettingsController settingsController;
        public TrainingPagerController trainingPager;
        public RouteTrainingController routeTrainingController;
        public Canvas secondaryView;

        private GameObject mapObject;
        /// <summary>
        /// Page last laid out; NotSet makes the next Update with the setting on run the switch
        /// again.
        /// </summary>
        private TrainingPagerController.Page currentPage= TrainingPagerController.Page.NotSet;

        private void Start()
        {
            enabled = false;
        }

        void Update()
        {
            if (!settingsController.Settings.secondaryView)
            {
                // A child under secondaryView is taken as the sign that the map still sits there
                // and must be returned.
                if (secondaryView.transform.childCount > 0)
                {
                    var map = trainingPager.GetMapGameObject();
                    routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = false;
                    // The map takes the placeholder's layout and sibling index before the
                    // placeholder is detached, because AddObjectToPager reads the placeholder
                    // while it is still in the pager.
                    AddObjectToPager(map);
                    RemovePlaceholder();
                    currentPage = TrainingPagerController.Page.NotSet;
                }
                return;
            }

            if (trainingPager.GetCurrentPage() == this.currentPage)
                return;

            mapObject = trainingPager.GetMapGameObject();
            var placeholder = trainingPager.GetPlaceholderGameObject();
            currentPage = trainingPager.GetCurrentPage();
            // The map is activated on every page change, whichever container receives it.
            routeTrainingController.SetMapActive(true);
            
            switch (currentPage)
            {
                case Page.Video:
                    {
                        logger.Info($"Showing video, add map to secondary view");
                        // The placeholder is placed first while the map is still in the pager, so
                        // it copies the map's rect and sibling index and keeps the page order
                        // intact.
                        AddObjectToPager(placeholder);
                        AddOjbectToSecondaryView(mapObject);
                        routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = true;
                        break;
                    }
                case Page.Map:
                    {
                        // Nothing to move when the map is already a pager child, for example after
                        // it was returned while the setting was off.
                        if (MapAddedInPager())
                            break;
                        logger.Info($"Showing map, add map to pager");
                        AddObjectToPager(mapObject);
                        routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = false;
                        RemovePlaceholder();
                        break;
                    }
                case Page.Statistics:
                    {
                        logger.Info($"Showing statistics, add map to secondary view");
                        AddObjectToPager(placeholder);
                        AddOjbectToSecondaryView(mapObject);
                        routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = true;
                        break;
                    }
            }
        }

        private void RemovePlaceholder()
        {
            // SetParent(null) only detaches the placeholder; it is not destroyed and can be
            // inserted again later.
            GameObject placeholder = GetPlaceholder();
            if(placeholder != null)
                placeholder.transform.SetParent(null);
        }

        private void AddOjbectToSecondaryView(GameObject go)
        {
            // Reparents the map, then sizes it to secondaryView's width and height and moves it to
            // secondaryView's position with no rotation.
            go.transform.SetParent(secondaryView.transform);
            go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (secondaryView.GetComponent<RectTransform>()).GetWidth());
            go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (secondaryView.GetComponent<RectTransform>()).GetHeight());
            go.GetComponent<RectTransform>().SetPositionAndRotation(secondaryView.transform.position, Quaternion.Euler(Vector3.zero));
        }

        private void AddObjectToPager(GameObject go)
        {
            var placeholder = GetPlaceholder();
            var rt = go.GetComponent<RectTransform>();
            
            // The layout source is the placeholder when one is in the pager, and otherwise the
            // map's own rect.
            SetValues(rt, placeholder == null ? mapObject.GetComponent<RectTransform>()  : placeholder.GetComponent<RectTransform>());

            // The pager's first child is treated as the container that holds the pages.
            var content = trainingPager.pager.transform.GetChild(0).transform;
            rt.transform.SetParent(content);

            // The sibling index decides where the object sits among the pager pages, taken from
            // the same source as its layout.
            rt.transform.SetSiblingIndex(placeholder == null ? mapObject.transform.GetSiblingIndex() : placeholder.transform.GetSiblingIndex());
        }

        private void SetValues(RectTransform rt, RectTransform valuesSource)
        {
            rt.anchoredPosition = valuesSource.anchoredPosition;
            rt.anchorMin = valuesSource.anchorMin;
            rt.anchorMax = valuesSource.anchorMax;
            rt.pivot = valuesSource.pivot;
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, valuesSource.GetWidth());
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, valuesSource.GetHeight());
            // The world position is copied after the size, so the object lands exactly where the
            // source was.
            rt.SetPositionAndRotation(valuesSource.transform.position, Quaternion.Euler(Vector3.zero));
        }

        private bool MapAddedInPager()
        {
            var content = trainingPager.pager.transform.GetChild(0).transform;
            for (int i = 0; i < content.childCount; i++)
            {
                if (content.GetChild(i).name == MapGameObjectName)
                    return true;
            }

            return false;
        }

        private GameObject GetPlaceholder()
        {
            var content = trainingPager.pager.transform.GetChild(0).transform;
            for (int i = 0; i < content.childCount; i++)
            {
                if (content.GetChild(i).name == PlaceholderGameObjectName)
                    return content.GetChild(i).gameObject;
            }

            return null;
        }

        public void Disable()
        {
            secondaryView.gameObject.SetActive(false);
            enabled = false;
        }
    }
}
