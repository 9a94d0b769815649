/*
 * Builds the end-of-activity results list. The stored records and the user's new time are sorted
 * by time, cut to a device-dependent count and renumbered. Each entry becomes a row prefab
 * instantiated under resultsCanvas, and the user's own summary goes into the separate `result`
 * view. The best of the first record and the user's time is the base for the "+difference" text on
 * lower rows. AddResults fills the dialog once, until Reset clears dialogSet, and each row's
 * avatar loads asynchronously through a coroutine.
 */
using Assets.Scripts.UI;
using Assets.Scripts.UI.Results;
using Assets.Scripts.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This dialog is displayed when the user finishes an activity.
/// It shows a list of best ranked results and the position and time taken by the user.
/// </summary>
public class RouteResultsDialogScript : PartiallyModalDialogScript
{
    /// <summary>
    /// Rows shown on non-phone devices; phones cap the list at phoneMaxResults instead.
    /// </summary>
    private const int maxResults = 5;
    private const int phoneMaxResults = 3;
    /// <summary>
    /// Pixel sizes summed by SetPanelHeight; for example 5 rows give 5*44 + 35 + 45 = 300.
    /// </summary>
    private const int resultHeight = 44;
    private const int footerHeight = 45;
    private const int headerHeight = 35;

    public RouteTrainingController trainingController;
    public GameObject resultPrefab;
    public Canvas resultsCanvas;
    public RectTransform panel;
    public VerticalLayoutGroup layout;
    public Result result;

    /// <summary>
    /// Set after the first AddResults so later calls add no duplicate rows; Reset clears it for the
    /// next activity.
    /// </summary>
    private bool dialogSet = false;

    private void Start()
    {
        // Only phones change the row spacing of the layout.
        if (!UIUtils.IsPhone)
            return;
        layout.spacing = 20;
    }

    public void AddResults(RealRider rider, double userFinishTime)
    {
        if (dialogSet)
            return;

        // Records[0] is taken as the fastest stored time; for example a user time of 95 against
        // Records[0] of 90 gives a standard of 90.
        double timeStandard;
        if (trainingController.Records != null && trainingController.Records.Length > 0)
            timeStandard = Math.Min(userFinishTime,  trainingController.Records[0].time);
        else
            timeStandard = userFinishTime;

        UserSplitResult user = GetUserResult(rider, userFinishTime, timeStandard, trainingController.Records);
        UserSplitResult[] results = GetResults(user);
        // Sized from the trimmed list, so the panel fits exactly the rows created below.
        SetPanelHeight(results.Length);

        for (int i = 0; i < results.Length; i++)
        {
            GameObject resultGO = Instantiate(resultPrefab, resultsCanvas.transform);
            ResultScript resultScript = resultGO.GetComponent<ResultScript>();
            SetUserResult(resultScript.result, results[i], timeStandard);

            var c = resultScript.result.background.color;
            // Alternates row opacity: even indices get the light value, odd indices the dark one.
            c.a = i % 2 == 0 ? VTColor.LightItemOpacity : VTColor.DarkItemOpacity;
            resultScript.result.background.color = c;
        }

        SetUserResult(result, user, timeStandard);
        dialogSet = true;
    }

    public void Reset()
    {
        dialogSet = false;
    }

    private UserSplitResult GetUserResult(RealRider rider, double userTime, double bestTime, UserSplitResult[] results)
    {
        if (results != null && results.Length > 0)
        {
            // Rank is the number of strictly faster records plus one; records of 80, 90 and 95
            // with a user time of 92 give 3, and an equal time does not push the user down.
            var position = results.Count((r) => r.time < userTime) + 1;
            return new UserSplitResult(rider.UserID, rider.Name, userTime, position, rider.Country);
        }
        else
        {
            // First user left a split time
            return new UserSplitResult(rider.UserID, rider.Name, userTime, 1, rider.Country);
        }
    }

    private UserSplitResult[] GetResults(UserSplitResult userResult)
    {
        List<UserSplitResult> results;

        if (trainingController.Records != null && trainingController.Records.Length > 0)
            results = trainingController.Records.ToList();
        else
            results = new List<UserSplitResult>();

        results.Add(userResult);
        int i = 0;

        // OrderBy is stable, so on a tie the existing records stay ahead of the user, who was
        // appended last.
        results = results.OrderBy(r => r.time).Take(UIUtils.IsPhone ? phoneMaxResults : maxResults).ToList();
        // Renumbers the kept entries 1..n after trimming, replacing any earlier positions.
        results.ForEach(r => r.position = ++i);

        return results.ToArray();
    }

    private void SetUserResult(Result view, UserSplitResult result, double bestTime)
    {
        view.userRank.text = $"{result.position}.";
        view.userName.text = $"{result.name}";
        view.userTime.text = $"{TimeFormatter.Format(result.time, TimeFormat.Style13)}";

        if (result.position == 1)
            view.userTimeDifference.gameObject.SetActive(false);
        else
            view.userTimeDifference.text = $"+{TimeFormatter.Format(result.time - bestTime, TimeFormat.Style13)}";

        // Avatar colour cycles through RiderColors by position modulo the palette length.
        view.avatarBackground.color = VTColor.RiderColors[result.position % VTColor.RiderColors.Length];
        LoadAvatar(result.userId, view.userAvatar);
    }

    private void SetPanelHeight(int resultsCount)
    {
        var sizeDelta = panel.sizeDelta;
        sizeDelta.y = (resultsCount * resultHeight) + headerHeight + footerHeight;
        panel.sizeDelta = sizeDelta;
    }

    private void LoadAvatar(int userId, Image avatar)
    {
        // Allows one retry; when no texture arrives, the avatar image is hidden.
        StartCoroutine(DownloadManager.LoadAvatarCoroutine(DownloadManager.GetAvatarUrl(userId), new Action<Texture2D, string>((texture, error) =>
        {
            if (texture)
            {
                avatar.gameObject.SetActive(true);
                avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }
            else
                avatar.gameObject.SetActive(false);
        }), 1 /*Maximum number of retries*/));
    }
}
