/*
 * Holds one participant's live values for the partners panel and turns them into a result row. The
 * constructor copies identity data from the training member and sets the initial display flags.
 * The view model then writes telemetry into the settable properties. Setting Power also updates
 * PowerPerKg whenever a positive weight is known. GetRouteResult builds either an in-progress row
 * or a finished row from the stored values.
 */
using System;
using System.Windows.Media;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using EvriNia.Properties;
using EvriNia.Settings;

namespace EvriNia.Routes.Training
{
  public class PartnersPanelItem
  {
    private float _memberWeight;
    private double _power;

    public double HeartRate { get; set; }

    public double Speed { get; set; }

    public double Power
    {
      get
      {
        return this._power;
      }
      set
      {
        this._power = value;
        // With a zero or negative weight PowerPerKg keeps its previous value, so there is no
        // division by zero. For example, 250 W at 75 kg gives about 3.33.
        if ((double) this._memberWeight <= 0.0)
          return;
        this.PowerPerKg = this._power / (double) this._memberWeight;
      }
    }

    public double PowerPerKg { get; set; }

    public double Distance { get; set; }

    public double Lead { get; set; }

    public string LeadString { get; set; }

    public TimeSpan TimeLoss { get; set; }

    public string TimeLossString { get; set; }

    public bool Finished { get; set; }

    public TimeSpan FinishTime { get; set; }

    public TimeSpan Delay { get; set; }

    public dravivioITrainingProfileMember TrainingMember { get; private set; }

    public string Name { get; private set; }

    public string AvatarUrl { get; private set; }

    public string CountryCode { get; private set; }

    public ImageSource Pin { get; private set; }

    public bool IsUser { get; private set; }

    public bool ShowTimeLoss { get; set; }

    public bool ShowPartnerPowerKg { get; set; }

    public PartnersPanelItem(dravivioITrainingProfileMember member, bool isUser)
    {
      this.TrainingMember = member;
      this.Name = member.MemberName;
      this.IsUser = isUser;
      this.AvatarUrl = member.MemberAvatarUrl;
      this.CountryCode = member.MemberCountryCode;
      this._memberWeight = member.MemberWeight;
      this.Pin = RouteImageHelper.UserImageSource(member.RaceNumber);
      // The time gap is shown only for virtual partners, and only while the partner difference
      // setting is Time.
      this.ShowTimeLoss = RideSettings.Default.PartnerDifference == Difference.Time && member is dravivioTrainingProfileVirtualPartner;
      this.CheckPowerKg();
    }

    internal void CheckPowerKg()
    {
      // This only turns the power-per-kg display on or off when the weight is positive. With no
      // usable weight the flag stays as it was.
      if ((double) this._memberWeight <= 0.0)
        return;
      this.ShowPartnerPowerKg = RideSettings.Default.PartnerPower;
    }

    public RouteResult GetRouteResult(int place, bool finished)
    {
      // An unfinished row carries the lead and the live heart rate, power and speed. A finished
      // row carries the finish time and the delay behind the winner instead.
      if (!finished)
        return new RouteResult(place, this.AvatarUrl, this.CountryCode, this.Name, this.Lead, this.LeadString, this.HeartRate, this.Power, this.Speed);
      return new RouteResult(place, this.AvatarUrl, this.CountryCode, this.Name, this.FinishTime, this.Delay);
    }
  }
}
