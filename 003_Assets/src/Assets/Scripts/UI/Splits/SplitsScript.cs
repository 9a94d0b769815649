/*
 * Drives a splits overlay for the followed rider. Each frame it looks for a split that lies less
 * than 500 units ahead of the rider, shows the canvas and fills an approaching panel with
 * distances and a progress bar. While the rider approaches, it builds a grid with the leader row
 * first, then the rider's row, then the stored results still slower than the rider's running time.
 * It removes rows the rider's time has passed and tops the grid back up. Once the rider's route
 * distance reaches the split it switches to an on-split panel with time and rank, then hides after
 * a fixed delay, resetting its flags and destroying the rows.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

public class SplitsScript : PhoneSizeScalingScript
    {

    /// <summary>
    /// Counts rows removed in this frame because the rider's time passed them. CheckCreateResults
    /// uses it as the number of replacement rows to create, then resets it to 0.
    /// </summary>
    private int passedResults = 0;
    /// <summary>
    /// Number of splitResults entries already turned into rows, so the next rows are taken from
    /// this offset; ClearResults resets it.
    /// </summary>
    private int createdResults = 0;
    private const float phoneScale = 0.75f;
    /// <summary>
    /// The split becomes current this far before its distance, and the progress bar spans this same
    /// window.
    /// </summary>
    private const double SplitDisplayDistance = 500d;
    /// <summary>
    /// Seconds the on-split panel stays up before Hide runs.
    /// </summary>
    private const float OnSplitDisplayDuration = 15f;
    /// <summary>
    /// Smallest screen-to-layout width ratio at which CheckSize still tries shrinking the layout
    /// instead of rejecting the column count.
    /// </summary>
    private const float ratioLimit = 0.97f;
    private const int panelWidth = 368;
    private const int resultWidth = 311;
    private const int phoneResultWidth = 250;
    private const int phonePanelWidth = 250;
    /// <summary>
    /// Visible row capacity is resultsColumns times this value.
    /// </summary>
    private const int resultsPerColumn = 3;
    /// <summary>
    /// Also the exclusive upper bound of the column search in CheckResultsColumns, so at most 9
    /// columns are tried.
    /// </summary>
    private const int endMargin = 10;
    private const int resultsMargin = 4;

#region Inspector properties

    public RouteTrainingController trainingController;
    public SettingsController settings;

    public GameObject resultPrefab;
    public GameObject mainRiderPrefab;
    public Canvas resultsGrid;
    public Canvas splitInfoPanel;
    public Canvas panel;

    public OnSplitPanel onSplitPanel;
    public ApproachingSplitPanel approachingSplitPanel;

#endregion

#region Private fields

    /// <summary>
    /// True once the rider's route distance reaches the current split; it selects the active panel
    /// and makes Update call UpdateOnSplitResults instead of UpdateApproachingPanel.
    /// </summary>
    private bool onSplit;
    /// <summary>
    /// Set when the hide coroutine starts, so SetPanelVisibility starts it only once per split.
    /// </summary>
    private bool hiding;

    /// <summary>
    /// Ensures the grid is built once per split; Hide clears it.
    /// </summary>
    private bool resultsAdded;
    private bool resultsUpdated;

    /// <summary>
    /// The split's results after the leader that were slower than the rider's running time when the
    /// grid was built; rows are created from it a few at a time.
    /// </summary>
    private UserSplitResult[] splitResults;

    private SplitResult currentSplit;

    /// <summary>
    /// Recomputed every frame from the screen width; 2 is only the starting value.
    /// </summary>
    private int resultsColumns = 2;

    /// <summary>
    /// The rank from the previous update, used to detect the rider dropping out of first place.
    /// </summary>
    private int lastPosition = -1;

#endregion

#region Properties

    public SplitResult CurrentSplit
    {
      get { return currentSplit; }
      // Assigning null does not hide the canvas; only Hide does that.
      set
      {
          currentSplit = value;
          if (value != null)
          {
            Show();
          }
      }
    }

#endregion

#region MonoBehaviour

    protected override void Start()
    {
        base.Start();

        // The canvas stays hidden until a split becomes current.
        this.GetComponent<Canvas>().enabled = false;
        passedResults = 0;
        createdResults = 0;
    }

    private void Update()
    {   
      // A new split is searched for only while none is current, so the current split holds until
      // Hide clears it.
      if (CurrentSplit == null)
        CheckCurrentSplit();

      SetPanelVisibility();

      CheckResultsColumns();

      if (!onSplit)
        UpdateApproachingPanel();
      else
        UpdateOnSplitResults();
    }

    #endregion


    /// <summary>
    /// Tries 1, 2, 3… columns and keeps the last count that fits, stopping at the first that
    /// doesn't; if even one column fails, the previous value stays.
    /// </summary>
    private void CheckResultsColumns()
    {
      for (int i = 1; i < endMargin; i++)
      {
        if (this.CheckSize(Screen.width, i))
          resultsColumns = i;
        else
          break;
      }
    }

    /// <summary>
    /// A layout slightly wider than the screen (ratio ≥ 0.97) is rescaled by that ratio and
    /// measured again. For example, 1000 px on a 980 px screen gives 0.98 and is retried; 1100 px
    /// gives about 0.89 and fails outright.
    /// </summary>
    private bool CheckSize(int screenWidth, int columns)
    {
      int panelWidth;
      int resultWidth;

      this.GetPanelResultWidth(out panelWidth, out resultWidth);

      var width = this.GetResultsWidth(panelWidth, resultWidth, columns);
      
      float ratio;
      if (width > screenWidth && this.CheckMinSize(width, out ratio))
      {
        this.GetPanelResultWidth(out panelWidth, out resultWidth, ratio);
        width = this.GetResultsWidth(panelWidth, resultWidth, columns);
      }

      return  width <= screenWidth;
    }

    private bool CheckMinSize(float width, out float ratio)
    {
      ratio = Screen.width / width;
      return ratio >= ratioLimit;
    }


    private void GetPanelResultWidth(out int panel, out int result, float ratio = 1)
    {
      panel = Mathf.FloorToInt((phoneSize ? phonePanelWidth : panelWidth) * ratio);
      result = Mathf.FloorToInt((phoneSize ? phoneResultWidth : resultWidth) * ratio);
    }

    /// <summary>
    /// Width = panel + columns × row + (columns + 1) margins, all times UIUtils.Scale, then ×0.75
    /// on phones. Desktop with Scale 1 and 2 columns: 368 + 622 + 12 = 1002.
    /// </summary>
    private float GetResultsWidth(int panel, int result, int columns)
    {
      var width = panel * UIUtils.Scale + columns * result * UIUtils.Scale + (columns + 1) * resultsMargin * UIUtils.Scale;
      return phoneSize ? width * phoneScale : width;
    }

    /// <summary>
    /// Takes the first result in array order that is slower than time. It returns a positive rank
    /// when positions run consecutively there, and otherwise a negation that SetOnSplitPanel shows
    /// with "+". Example: positions 1, 2, 3 with times 10, 20, 30 and time 15 give result 2, whose
    /// predecessor is 1, so the rank is 2. Positions ≥ 100 give -100, and no results gives 1.
    /// </summary>
    private int GetSplitRank(double time)
    {
      foreach (var result in CurrentSplit.results)
      {
        if (time < result.time)
        {
            bool continuousRank = CheckContinuousRank(result);
            if (continuousRank)
            {
              int pos = result.position;
              return pos < 100 ? (pos > 0 ? pos : 1) : -100;
            }
            else
            {
              return -GetPreviousRank(result);
            }
         }
      }

        // The rider is slower than every stored result: rank one past the end if the last position
        // is consecutive and below 100.
        if (CurrentSplit.results.Length > 0)
        {
            var lastResult = CurrentSplit.results.Last();
            if (lastResult.position < 100 && CheckContinuousRank(lastResult))
            {
                return CurrentSplit.results.Length + 1;
            }
            else
            {
                return -CurrentSplit.results.Last().position;
            }
      }
      else
      {
            return 1;
      }
    }

    private int GetPreviousRank(UserSplitResult result)
    {
      var index = Array.IndexOf(CurrentSplit.results, result);
      // The first entry has no predecessor, so 0 is returned.
      return index > 0 ? CurrentSplit.results[index - 1].position : 0;
    }

    /// <summary>
    /// Compares with the previous entry, or with the next one for the first entry; a split with a
    /// single result counts as not continuous.
    /// </summary>
    private bool CheckContinuousRank(UserSplitResult result)
    {
      var index = Array.IndexOf(CurrentSplit.results, result);
      var position = result.position;

        if (index > 0)
        {
            return CurrentSplit.results[index - 1].position == position - 1;
        }
        else if (CurrentSplit.results.Length > 1)
        {
            return CurrentSplit.results[index + 1].position == position + 1;
        }
        else
        {
            return false;
        }
    }

    private void CheckCurrentSplit()
    {
      IRouteRider follower = trainingController.FollowedRider;

        if (follower == null)
        {
            return;
        }

        if (trainingController.Splits == null)
        {
            return;
        }

        if (follower.IsAtFinish)
        {
            CurrentSplit = null;
            return;
        }

      float riderDistance = follower.RouteDistance;
      // The rider must be strictly before the split distance, so a split already reached is never
      // picked again after Hide.
      CurrentSplit = trainingController.Splits.FirstOrDefault(s =>
        riderDistance > s.distance - SplitDisplayDistance && riderDistance < s.distance);
    }

    private void SetPanelVisibility()
    {
      var rider = trainingController.FollowedRider;
        // At the finish, Hide runs on every frame.
        if (rider != null && rider.IsAtFinish)
        {
            Hide();
            return;
        }

      onSplitPanel.panel.gameObject.SetActive(onSplit);
      approachingSplitPanel.panel.gameObject.SetActive(!onSplit);

        if (onSplit && !hiding)
        {
          StartCoroutine(HideAfterDelay(OnSplitDisplayDuration));
        }
    }

    private void UpdateApproachingPanel()
    {
        if (CurrentSplit == null)
        {
            return;
        }

      var rider = trainingController.FollowedRider;
        if (rider == null)
        {
            return;
        }

        if (!resultsAdded && CurrentSplit.results.Length > 0)
        {
                AddResults();
        }

      approachingSplitPanel.splitName.text = CurrentSplit.name;
      string[] splitDistance = VTUnits.FormatDistanceParts(CurrentSplit.distance, settings.Settings.UnitSystem);
      approachingSplitPanel.splitDistance.text = splitDistance[0];
      approachingSplitPanel.splitDistanceUnits.text = splitDistance[1];
      string[] distanceToPlit = VTUnits.FormatDistanceParts(CurrentSplit.distance - rider.RouteDistance, settings.Settings.UnitSystem);
      approachingSplitPanel.distanceToSplit.text = distanceToPlit[0];
      approachingSplitPanel.distanceToSplitUnits.text = distanceToPlit[1];
      approachingSplitPanel.progress.value = (float)(ComputeProgress(rider.RouteDistance));

      // Update stops calling this method once onSplit is true, so the on-split panel is filled
      // exactly once, on the arrival frame.
      onSplit = rider.RouteDistance >= CurrentSplit.distance;
        if (onSplit)
        {
          this.SetOnSplitPanel(rider);
        }

        UpdateResults();
    }

    private void SetOnSplitPanel(IRouteRider rider)
    {
      onSplitPanel.splitName.text = CurrentSplit.name + " Result";
      onSplitPanel.userName.text = rider.Name;
      // The on-split figures use TotalTime, while the approaching rows compare RunningTime.
      double finishTime = rider.Training.TotalTime;

        logger.Info($"Rider {rider.Name} arrived on split {CurrentSplit.name} in {TimeFormatter.Format(finishTime, TimeFormat.Style1)}");

      onSplitPanel.userSplitTime.text = TimeFormatter.Format(finishTime, TimeFormat.Style1);

      int rank = GetSplitRank(finishTime);
        // For example, rank 5 shows "Rank #5" and rank -7 shows "Rank #7+".
        onSplitPanel.userRank.text = $"Rank #{Mathf.Abs(rank)}{(rank > 0 ? string.Empty : "+")}";
    }

    private void AddResults()
    {
        logger.Info($"Add split results");

        this.ClearResults();

        var leader = CurrentSplit.results.FirstOrDefault();
        var rider = trainingController.FollowedRider;

        if (leader == null || rider == null)
        {
            return;
        }

            // Child order is fixed: leader row at index 0, rider row at index 1, other results
            // from index 2.
            var go = Instantiate(resultPrefab, resultsGrid.transform);
      var s = go.GetComponent<RectTransform>().sizeDelta;
      var aux = go.GetComponent<RiderSplitResult>();
        aux.Leader = true;
        aux.Result = leader;

        var mainGo = Instantiate(mainRiderPrefab, resultsGrid.transform);
      var mainResult = mainGo.GetComponent<MainRiderSplitResult>();
        mainResult.Init(rider.Name, rider.Color, (rider as RouteRealRider).ID);
        this.lastPosition = this.GetSplitRank(rider.Training.TotalTime);

        // A rider faster than the leader gets the top slot.
        if (rider.Training.TotalTime < leader.time)
        {
            mainGo.transform.SetAsFirstSibling();
        }

        this.splitResults = CurrentSplit.results.Skip(1).Where(r => r.time > rider.Training.RunningTime).ToArray();

        resultsAdded = true;
    }

    private void UpdateResults()
    {
        var leader = CurrentSplit.results.FirstOrDefault();
        var rider = trainingController.FollowedRider;

        if (leader == null || rider == null)
        {
            return;
        }

        var mainResult = resultsGrid.GetComponentInChildren<MainRiderSplitResult>();

      var position = this.GetSplitRank(rider.Training.RunningTime);

        // The time passed in is relative to the leader, so it is negative while the rider is
        // ahead.
        mainResult.UpdateTime(rider.Training.RunningTime - leader.time, position);

      double timeToLeader = rider.Training.RunningTime - leader.time;
      var passedCount = 0;

        // When the rider was first and no longer is, the top row moves to second place.
        if (this.lastPosition != position && this.lastPosition == 1)
        {
            resultsGrid.transform.GetChild(0).SetSiblingIndex(1);
        }

        if (resultsGrid.transform.childCount > 2)
        {
            // Rows from index 2 are counted only while they are consecutively passed. Destroy
            // takes effect after the frame, so the indices here still point at the counted rows.
            for (int i = 2; i < resultsGrid.transform.childCount; i++)
            {
                if (resultsGrid.transform.GetChild(i).GetComponent<RiderSplitResult>().Result.time < rider.Training.RunningTime)
                {
                    passedCount++;
                    passedResults++;
                }
                else
                    break;
            }

            for (int i = 0; i < passedCount; i++)
            {
                Destroy(resultsGrid.transform.GetChild(2 + i).gameObject);
            }
        }

        this.lastPosition = position;

        this.CheckCreateResults(leader);
        this.SetResultsVisibility();
    }

    private void CheckCreateResults(UserSplitResult leader)
    {
        var resultsToCreate = this.splitResults.Skip(this.createdResults).Take(GetTakeResultsCount()).ToList();
        foreach (var result in resultsToCreate)
        {
                var go = Instantiate(resultPrefab, resultsGrid.transform);
                var aux = go.GetComponent<RiderSplitResult>();
            aux.Leader = false;
            aux.LeaderTime = leader.time;
            aux.Result = result;

            createdResults++;
        }
        passedResults = 0;
    }

    /// <summary>
    /// Refills exactly as many rows as were passed. Otherwise it fills up to capacity, or to all
    /// results plus the leader and rider rows, minus the rows present. Example: 2 columns give
    /// capacity 6, and with 10 results and 2 rows that means 4 to create. A negative count makes
    /// Take return nothing.
    /// </summary>
    private int GetTakeResultsCount()
    {
        if (passedResults > 0)
        {
            return passedResults;
        }
        else
        {
            return ((splitResults.Length > resultsColumns * resultsPerColumn ?
                            resultsColumns * resultsPerColumn :
                            splitResults.Length + 2) - resultsGrid.transform.childCount);
        }
    }

    private void UpdateOnSplitResults()
    {
        if (resultsUpdated)
            return;

        var result = resultsGrid.GetComponentInChildren<MainRiderSplitResult>();
        if (result != null)
            result.ShowPosition();

        // Starts after the top row; the null check skips children without a RiderSplitResult.
        for (int i = 1; i < resultsGrid.transform.childCount; i++)
        {
            var child = resultsGrid.transform.GetChild(i).GetComponent<RiderSplitResult>();
            if (child != null)
                child.UpdatePosition();
      }

      resultsUpdated = true;
    }

    private void SetResultsVisibility()
    {
        for (int i = 0; i < resultsGrid.transform.childCount; i++)
        {
                var go = resultsGrid.transform.GetChild(i).gameObject;
          // Only the first columns × 3 rows are active, and only those load avatars.
          var show = i < resultsColumns * resultsPerColumn;
            go.SetActive(show);
          if (show) go.GetComponent<RiderSplitResult>().LoadAvatar();
        }
    }

    /// <summary>
    /// Fraction of the approach window covered, where a split nearer than 500 to the route start
    /// shrinks the window. Split at 300: start -200 becomes 0 and the span becomes 300, so a rider
    /// at 150 gives 0.5.
    /// </summary>
    private double ComputeProgress(double riderDistance)
    {
        var start = CurrentSplit.distance - SplitDisplayDistance;
      var distance = SplitDisplayDistance;
        if (start < 0)
        {
            distance += start;
            start = 0;
        }

        return (riderDistance - start) / distance;
    }

    private void ClearResults()
    {
        logger.Info("Destroy split results objects");
        // Destroy is deferred to the end of the frame, so childCount stays stable during this
        // loop.
        for (int i = 0; i < resultsGrid.transform.childCount; i++)
        {
            Destroy(resultsGrid.transform.GetChild(i).gameObject);
        }

        createdResults = 0;
    }

    private void Show()
    {
        logger.Info($"Show splits panel");

        this.GetComponent<Canvas>().enabled = true;
    }

    private IEnumerator HideAfterDelay(float delay)
    {
        logger.Info($"Hide splits panel after {delay}s delay");

        // Set before waiting so later frames don't start a second timer.
        hiding = true;

      yield return new WaitForSeconds(delay);

      Hide();
    }

    public void Hide()
    {
        logger.Info($"Hide splits panel");

        this.GetComponent<Canvas>().enabled = false;

        CurrentSplit = null;
        // Clearing these flags lets the next split rebuild its grid and panels from scratch.
        resultsAdded = resultsUpdated = onSplit = hiding = false;

        ClearResults();
    }

    public override void SetPhoneSize()
    {
        // Makes the width calculations use the phone panel and row widths and the 0.75 factor.
        this.phoneSize = true;
        this.SetPanelPhoneSize(this.splitInfoPanel.GetComponent<RectTransform>());
        this.resultsGrid.GetComponent<RectTransform>().anchoredPosition = new Vector2(191.5f, this.resultsGrid.GetComponent<RectTransform>().anchoredPosition.y);
        this.resultsGrid.GetComponent<RectTransform>().localScale = new Vector3(phoneScale, phoneScale, 1f);

        this.resultsGrid.GetComponent<GridLayoutGroup>().cellSize = new Vector2(phonePanelWidth, 29);

        this.onSplitPanel.userSplitTime.fontSize = 30;
        this.onSplitPanel.userName.fontSize = 24;
        this.onSplitPanel.userName.GetComponent<RectTransform>().sizeDelta = new Vector2(99, onSplitPanel.userName.GetComponent<RectTransform>().sizeDelta.y);
        this.onSplitPanel.userRank.fontSize = 16;

        this.panel.GetComponent<RectTransform>().offsetMin = new Vector2(7.5f, 7.5f);
        this.panel.GetComponent<RectTransform>().offsetMax = new Vector2(-7.5f, 0f);
    }

    private void SetPanelPhoneSize(RectTransform panel)
    {
        panel.sizeDelta = new Vector2(phonePanelWidth, panel.sizeDelta.y);
        panel.localScale = new Vector3(phoneScale, phoneScale, 1f);
    }
}
