/*
 * Lets the user search the other riders on the route by name and jump to one of them.
 * UpdateResults takes a keyword and gathers up to three case-insensitive name matches, excluding
 * the followed rider. It destroys rows whose rider no longer matches, creates rows only for newly
 * matched IDs, and resizes the panel to fit. Each row gets FollowRider as its callback; that
 * callback copies the chosen rider's route distance onto the followed rider and closes the menu
 * through MenuScript.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FindRidersScript : PhoneSizeScalingScript {
    public SettingsController settingsController;
    public RouteTrainingController trainingController;
    public MenuScript menuScript;
    public Canvas panel;
    public Canvas searchResultsCanvas;
    public GameObject riderSearchResultPrefab;
    public Text searchText;
    public InputField searchInput;
    private const int SearchResultsLimit = 3;
    private const float resultHeight = 44;
    private const float top = 75;
    private const float bottom = 30;

    /// <summary>
    /// Rows are keyed by rider ID, so a rider who stays in the results keeps the same row across
    /// keystrokes.
    /// </summary>
    private Dictionary<int, GameObject> displayedSearchResults = new Dictionary<int, GameObject>();

    protected override void Start() {
        base.Start();
        // Starts sized for zero results: 0 * 44 + 75 + 30 = 105.
        UpdateHeight(0);
    }

    public void Init() {
        searchText.text = string.Empty;
        searchInput.Select();
        searchInput.ActivateInputField();
    }

    public void UpdateResults(string keyword) {
        var searchResults = SearchRiders(keyword);
        CheckRemoveDisplayedResults(searchResults);

        for (int i = 0; i < searchResults.Count; i++) {
            // search result already displayed
            if (displayedSearchResults.Any(sr => sr.Key == searchResults[i].ID))
                continue;
            var go = Instantiate(riderSearchResultPrefab, searchResultsCanvas.transform);
            // Shading alternates by position in the current results when a row is created; a row
            // that is kept keeps its original shading even if its position changes.
            SetSearchResult(go.GetComponent<FindRidersSearchResultScript>(), searchResults[i], i % 2 == 0);
            displayedSearchResults.Add(searchResults[i].ID, go);
        }

        UpdateHeight(searchResults.Count);
    }

    /// <summary>
    /// This list will NOT contain followed rider.
    /// </summary>
    private List<IRouteRider> SearchRiders(string keyword) {
        var riders = trainingController.GetAllRouteRiders(false);
        // The followed rider is dropped from the list before matching, so it cannot be offered as
        // a result.
        riders.Remove(trainingController.FollowedRider);
        // Both the name and the keyword are lowercased, so "ann" matches "Anna"; an empty keyword
        // matches every name, so the first three riders are shown.
        return riders.Where(r => r.Name.ToLower().Contains(keyword.ToLower())).Take(SearchResultsLimit).ToList();
    }

    private void CheckRemoveDisplayedResults(List<IRouteRider> searchResults) {
        var toRemove = new List<int>();
        foreach (var displayed in displayedSearchResults) {
            if (!searchResults.Any(r => r.ID == displayed.Key))
                toRemove.Add(displayed.Key);
        }
        toRemove.ForEach(key => {
            Destroy(displayedSearchResults[key]);
            displayedSearchResults.Remove(key);
        });
    }

    private void SetSearchResult(FindRidersSearchResultScript script, IRouteRider rider, bool useDarkBackground) {
        script.RiderId = rider.ID;
        script.RiderName.text = rider.Name;
        script.LoadAvatar(rider.UserID);
        script.AvatarBackground.color = rider.Color;
        var routeDistance = VTUnits.FormatDistanceParts(rider.RouteDistance, settingsController.Settings.UnitSystem);
        script.RiderRouteDistance.text = routeDistance[0];
        script.RouteDistanceUnits.text = routeDistance[1];
        var background = script.Background.color;
        background.a = useDarkBackground ? VTColor.DarkItemOpacity : VTColor.LightItemOpacity;
        script.Background.color = background;
        script.FollowRiderAction = FollowRider;
    }

    private void FollowRider(int riderId) {
        // The rider is looked up again by ID when a row is clicked and ignored if it is no longer
        // listed; SingleOrDefault throws if two riders share that ID.
        var rider = trainingController.GetAllRouteRiders(false).SingleOrDefault(r => r.ID == riderId);
        if (rider == null)
            return;
        // Following works by moving the followed rider to the chosen rider's route distance.
        trainingController.FollowedRider.RouteDistance = rider.RouteDistance;
        menuScript.Hide();
    }

    private void UpdateHeight(int numberOfResults) {
        var size = panel.GetComponent<RectTransform>();
        Vector2 sizeDelta = size.sizeDelta;
        // For example, three results give 3 * 44 + 75 + 30 = 237.
        sizeDelta.y = numberOfResults * resultHeight + top + bottom;
        size.sizeDelta = sizeDelta;
    }

    /// <summary>
    /// Unlike the other phone overrides shown here, this one does not call the base method; it only
    /// sets the anchored y to -10.
    /// </summary>
    public override void SetPhoneSize() {
        Vector2 offset = GetComponent<RectTransform>().anchoredPosition;
        offset.y = -10;
        GetComponent<RectTransform>().anchoredPosition = offset;
    }
}
