/*
 * Builds and switches the ride's pages under the pager's first child. CreatePages replaces any
 * pages with a video page, added only when the training controller has video, and a map page.
 * AddStatisticsPage appends one statistics page later. Pages keep their order of addition, and
 * ShowPage moves a wrapping index through them and tells the training controller whether video and
 * map stay active.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The pages of the ride (video, map, statistics) in the pager's content (its first child).
    /// </summary>
    public class TrainingPagerController : MonoBehaviourWithLog
    {
        public enum Page { NotSet, Video, Map, Statistics }

        public RouteTrainingController trainingController;
        public SettingsController settingsController;
        public GameObject pager;
        public GameObject videoPagePrefab;
        public GameObject mapPagePrefab;
        public GameObject placeholderPrefab;
        public GameObject statisticsPagePrefab;

        private readonly List<KeyValuePair<Page, GameObject>> pages = new List<KeyValuePair<Page, GameObject>>();
        /// <summary>
        /// Index into pages, −1 while there are none.
        /// </summary>
        private int current = -1;

        private Transform Content
        {
            get { return pager.transform.GetChild(0); }
        }

        public void CreatePages()
        {
            DestroyPages();
            AddPage(Page.Video, videoPagePrefab);
            AddPage(Page.Map, mapPagePrefab);
            // Starts on the first page, or on none when both prefabs were skipped.
            current = pages.Count > 0 ? 0 : -1;
        }

        public void DestroyPages()
        {
            // Unity destroys the objects at the end of the frame, while the list is cleared at
            // once.
            foreach (var page in pages)
                Destroy(page.Value);
            pages.Clear();
            current = -1;
        }

        public void AddStatisticsPage()
        {
            // Only one statistics page is ever added.
            if (pages.Exists(p => p.Key == Page.Statistics))
                return;
            GameObject page = AddPage(Page.Statistics, statisticsPagePrefab);
            StatisticsScript statistics = page != null ? page.GetComponentInChildren<StatisticsScript>() : null;
            if (statistics != null)
                statistics.Initialize(trainingController, settingsController.Settings.UnitSystem);
        }

        public Page GetCurrentPage()
        {
            return current >= 0 ? pages[current].Key : Page.NotSet;
        }

        // moves by the given number of pages
        public void ShowPage(int step)
        {
            if (pages.Count == 0)
                return;
            // Wraps both ways: with three pages, step −1 from page 0 gives page 2.
            current = (current + step + pages.Count) % pages.Count;
            logger.Info("Page {0}", GetCurrentPage());
            // Video plays only on its own page; the map stays active on the video and map pages.
            trainingController.SetVideoActive(GetCurrentPage() == Page.Video);
            trainingController.SetMapActive(GetCurrentPage() != Page.Statistics);
        }

        public GameObject GetMapGameObject()
        {
            return Find(Page.Map);
        }

        public GameObject GetPlaceholderGameObject()
        {
            if (placeholderPrefab == null)
                return null;
            // Reuses a placeholder already under the content, found by the name Unity gives
            // clones, before instantiating one.
            Transform placeholder = Content.Find(placeholderPrefab.name + "(Clone)");
            return placeholder != null ? placeholder.gameObject : Instantiate(placeholderPrefab, Content);
        }

        private GameObject Find(Page kind)
        {
            // A missing kind yields the default pair, so the result is null.
            var page = pages.Find(p => p.Key == kind);
            return page.Value;
        }

        private GameObject AddPage(Page kind, GameObject prefab)
        {
            // Returns null and adds no page for a missing prefab or for a video page without
            // video.
            if (prefab == null || (kind == Page.Video && !trainingController.HasVideo))
                return null;
            GameObject page = Instantiate(prefab, Content);
            pages.Add(new KeyValuePair<Page, GameObject>(kind, page));
            return page;
        }
    }
}
