/*
 * Keeps a ranked list of PartnersPanelItem, one for each training member, and updates it from
 * training events. Member ValueChanged events write heart rate, distance, speed and power into the
 * matching item. Each training time tick re-sorts the list, recomputes every partner's lead
 * against the local user, and publishes the results at most once every half second. Results are
 * also published whenever a RouteResultsRequestMessage arrives. onFinish records each finish time
 * and the delay behind the fastest finisher. A restart message clears the Finished flags.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Helper;
using EvriNia.Properties;
using EvriNia.Routes.Messages;
using EvriNia.Settings;

namespace EvriNia.Routes.Training
{
  public class PartnersPanelViewModel : SubscribedViewModelBase, IHandle<RouteResultsRequestMessage>, IHandle, IHandle<TrainingMessage>
  {
    /// <summary>
    /// Matches the 0.5 second threshold written out in Training_TrainingTimeChanged.
    /// </summary>
    private const double PROVISIONAL_RESULTS_UPDATE_RATE = 0.5;
    private readonly dravivioTrainingProfileLocalUser localUser;
    private List<PartnersPanelItem> _partners;
    /// <summary>
    /// Starting at MinValue means the first time tick always publishes results.
    /// </summary>
    private DateTime lastUpdate = DateTime.MinValue;

    public List<PartnersPanelItem> Members
    {
      get
      {
        return this._partners;
      }
    }

    public string TotalMembers
    {
      get
      {
        return string.Format("/ {0}", (object) this._partners.Count);
      }
    }

    public int CurrentPosition
    {
      get
      {
        // An empty list reports position 1. Otherwise Single requires exactly one item flagged
        // IsUser and throws if there is none or more than one.
        if (this._partners.Count <= 0)
          return 1;
        return this._partners.IndexOf(Enumerable.Single<PartnersPanelItem>((IEnumerable<PartnersPanelItem>) this._partners, (Func<PartnersPanelItem, bool>) (p => p.IsUser))) + 1;
      }
    }

    public dravivioUser User { get; private set; }

    public PartnersPanelViewModel(dravivioTrainingProfileLocalUser localUser, dravivioTrainingProfile training)
    {
      this.User = IoC.Get<dravivioApplicationBackend>((string) null).LoggedUser;
      this._partners = new List<PartnersPanelItem>();
      this.localUser = localUser;
      ((dravivioTraining)training).MemberAdded += new dravivioTrainingMemberAction(this.ProfileTraining_MemberAdded);
      ((dravivioTraining)training).TrainingTimeChanged += new dravivioTrainingAction(this.Training_TrainingTimeChanged);
      // The item list is built from localUser.ProfileTraining, while the event subscriptions below
      // loop over the training passed in.
      this.SetTrainingMembers();
      foreach (dravivioITrainingMember trainingMember in ((dravivioTraining)training).Members)
      {
        trainingMember.ValueChanged += new dravivioMemberAttributeValueAction(this.member_ValueChanged);
        (trainingMember as dravivioITrainingProfileMember).onFinish += new dravivioTrainingMemberAction(this.PartnersPanelViewModelNew_onFinish);
      }
      // This subscription is what lets the messenger deliver the RouteResultsRequestMessage and
      // TrainingMessage handlers.
      this._messenger.Subscribe((object) this);
    }

    private void Training_TrainingTimeChanged(dravivioTraining training)
    {
      // The sort puts finished items first, orders them by earliest FinishTime, then by greatest
      // Distance. For example, finishers at 58:00 and 1:00:00 come before riders still on course,
      // and among those 42 km ranks above 40 km. The list index is then the place.
      this._partners = Enumerable.ToList<PartnersPanelItem>(Enumerable.ThenByDescending<PartnersPanelItem, double>(Enumerable.ThenBy<PartnersPanelItem, TimeSpan>(Enumerable.OrderByDescending<PartnersPanelItem, bool>((IEnumerable<PartnersPanelItem>) this._partners, (Func<PartnersPanelItem, bool>) (m => m.Finished)), (Func<PartnersPanelItem, TimeSpan>) (m => m.FinishTime)), (Func<PartnersPanelItem, double>) (m => m.Distance)));
      // Re-evaluated on every tick so a change to the power setting takes effect during the ride.
      this._partners.ForEach((Action<PartnersPanelItem>) (p => p.CheckPowerKg()));
      this.UpdateLead(Enumerable.Single<PartnersPanelItem>((IEnumerable<PartnersPanelItem>) this._partners, (Func<PartnersPanelItem, bool>) (p => p.IsUser)));
      this.NotifyOfPropertyChange("Members");
      this.NotifyOfPropertyChange("CurrentPosition");
      // This throttles publishing. If 0.3 s have passed since the last publish, nothing is sent;
      // after 0.6 s, results are sent again.
      if (DateTime.Now.Subtract(this.lastUpdate) <= TimeSpan.FromSeconds(0.5))
        return;
      this.GetResults();
    }

    private void PartnersPanelViewModelNew_onFinish(dravivioTrainingMember member)
    {
      PartnersPanelItem partnerForMember = this.GetPartnerForMember(member);
      if (partnerForMember == null)
        return;
      // The finish time is the training's elapsed seconds at the moment this member finishes.
      partnerForMember.FinishTime = TimeSpan.FromSeconds(member.Training.ElapsedTime);
      // This member is not yet marked Finished, so the very first finisher gets a zero delay.
      // Later ones are measured against the earliest finish time: 3660 s against a winner at 3600
      // s gives a 60 s delay.
      if (Enumerable.Any<PartnersPanelItem>((IEnumerable<PartnersPanelItem>) this._partners, (Func<PartnersPanelItem, bool>) (m => m.Finished)))
      {
        PartnersPanelItem partnersPanelItem = Enumerable.First<PartnersPanelItem>((IEnumerable<PartnersPanelItem>) Enumerable.OrderBy<PartnersPanelItem, TimeSpan>(Enumerable.Where<PartnersPanelItem>((IEnumerable<PartnersPanelItem>) this._partners, (Func<PartnersPanelItem, bool>) (m => m.Finished)), (Func<PartnersPanelItem, TimeSpan>) (m => m.FinishTime)));
        partnerForMember.Delay = partnerForMember.FinishTime - partnersPanelItem.FinishTime;
      }
      else
        partnerForMember.Delay = new TimeSpan();
      partnerForMember.Finished = true;
      this.NotifyOfPropertyChange("Members");
    }

    private void ProfileTraining_MemberAdded(dravivioTrainingMember member)
    {
      member.ValueChanged += new dravivioMemberAttributeValueAction(this.member_ValueChanged);
      (member as dravivioITrainingProfileMember).onFinish += new dravivioTrainingMemberAction(this.PartnersPanelViewModelNew_onFinish);
      // Members added after construction are never treated as the local user.
      this._partners.Add(new PartnersPanelItem(member as dravivioITrainingProfileMember, false));
      this.NotifyOfPropertyChange("Members");
      this.NotifyOfPropertyChange("TotalMembers");
    }

    private void member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
    {
      this.UpdateMemberAttributeValue(member, val);
    }

    private void UpdateMemberAttributeValue(dravivioITrainingMember member, dravivioAttributeValue val)
    {
      PartnersPanelItem partnerForMember = this.GetPartnerForMember(member);
      if (partnerForMember == null)
        return;
      switch (val.Attribute)
      {
        case dravivioAttribute.HeartRate:
          partnerForMember.HeartRate = val.Value;
          break;
        case dravivioAttribute.Distance:
          // The distance is read from the member itself rather than from the event value.
          partnerForMember.Distance = ((dravivioITrainingProfileMember) member).Distance;
          break;
        case dravivioAttribute.Speed:
          // The factor 3.6 converts metres per second to kilometres per hour.
          partnerForMember.Speed = val.Value * 3.6f;
          break;
        case dravivioAttribute.Power:
          partnerForMember.Power = val.Value;
          break;
      }
    }

    private void SetTrainingMembers()
    {
      this._partners = new List<PartnersPanelItem>();
      dravivioITrainingMember[] array = Enumerable.ToArray<dravivioITrainingMember>((IEnumerable<dravivioITrainingMember>) this.localUser.ProfileTraining.Members);
      for (int index = 0; index < array.Length; ++index)
      {
        // Reference identity decides which item belongs to the local user.
        bool isUser = (object) array[index] == (object) this.localUser;
        this._partners.Add(new PartnersPanelItem(array[index] as dravivioITrainingProfileMember, isUser));
      }
      this.NotifyOfPropertyChange("Members");
      this.NotifyOfPropertyChange("TotalMembers");
    }

    private void UpdateLead(PartnersPanelItem user)
    {
      foreach (PartnersPanelItem partnersPanelItem in this.Members)
      {
        if (!partnersPanelItem.IsUser)
        {
          if (RideSettings.Default.PartnerDifference == Difference.Distance || !(partnersPanelItem.TrainingMember is dravivioTrainingProfileVirtualPartner))
          {
            if (partnersPanelItem.ShowTimeLoss && RideSettings.Default.PartnerDifference == Difference.Distance)
            {
              partnersPanelItem.ShowTimeLoss = false;
              this.NotifyOfPropertyChange(() => this.Members);
            }
            // A positive Lead means the partner is ahead. For example, a partner at 5200 and a
            // user at 5000 gives a Lead of 200.
            partnersPanelItem.Lead = partnersPanelItem.Distance - user.Distance;
            partnersPanelItem.LeadString = UnitHelper.DistanceToStringAdvanced((float) partnersPanelItem.Lead, this.User.UnitSystem, 1f);
          }
          else
          {
            if (!partnersPanelItem.ShowTimeLoss && RideSettings.Default.PartnerDifference == Difference.Time && partnersPanelItem.TrainingMember is dravivioTrainingProfileVirtualPartner)
            {
              partnersPanelItem.ShowTimeLoss = true;
              this.NotifyOfPropertyChange("Members");
            }
            double num = partnersPanelItem.Distance - user.Distance;
            partnersPanelItem.Lead = num;
            // The speed used is that of whoever is behind: the user's speed when the partner
            // leads, otherwise the partner's. The time gap is the distance gap divided by that
            // speed, so 200 / 8 gives 25 seconds.
            dravivioAttributeValue valueByAttribute = (num > 0.0 ? user : partnersPanelItem).TrainingMember.GetLastActivityValueByAttribute(dravivioAttribute.Speed);
            if (valueByAttribute != null)
            {
              double validValue = valueByAttribute.GetValidValue();
              // Speeds below 0.1 count as zero. In that case TimeLoss and TimeLossString are left
              // unchanged rather than divided by near-zero.
              if (validValue < 0.1)
                validValue = 0.0;
              if (dravivioAttributeValue.IsValidValue(validValue) && validValue != 0.0)
              {
                double totalSeconds = num / validValue;
                partnersPanelItem.TimeLoss = TimeSpan.FromSeconds(totalSeconds);
                partnersPanelItem.TimeLossString = partnersPanelItem.TimeLoss.ToString("hh\\:mm\\:ss");
              }
            }
          }
        }
      }
    }

    private void GetResults()
    {
      List<RouteResult> list = new List<RouteResult>();
      RouteResult routeResult = (RouteResult) null;
      for (int index = 0; index < this._partners.Count; ++index)
      {
        // The user's row is kept separately as well as in the full list, and both use the same
        // place numbering.
        if (this._partners[index].IsUser)
          routeResult = this._partners[index].GetRouteResult(index + 1, this._partners[index].Finished);
        list.Add(this._partners[index].GetRouteResult(index + 1, this._partners[index].Finished));
      }
      // Publishing goes to the UI thread, and the timestamp is reset for the throttle in
      // Training_TrainingTimeChanged.
      this._messenger.PublishOnUIThread((object) new RouteResultsResponseMessage(list, routeResult, this.localUser));
      this.lastUpdate = DateTime.Now;
    }

    private PartnersPanelItem GetPartnerForMember(dravivioITrainingMember member)
    {
      // Items are matched to members by reference identity. It returns null for an unknown member,
      // and callers ignore that case.
      return Enumerable.FirstOrDefault<PartnersPanelItem>((IEnumerable<PartnersPanelItem>) this._partners, (Func<PartnersPanelItem, bool>) (p => (object) p.TrainingMember == (object) member));
    }

    public void Handle(RouteResultsRequestMessage message)
    {
      this.GetResults();
    }

    public void Handle(TrainingMessage message)
    {
      // Only a training restart is acted on. FinishTime and Delay stay as they were; only the
      // Finished flags are cleared.
      if (message.MessageType != MessageType.RestartTraining)
        return;
      foreach (PartnersPanelItem partnersPanelItem in this._partners)
        partnersPanelItem.Finished = false;
      this.NotifyOfPropertyChange("Members");
    }
  }
}
