/*
 * Fetches the user's heart-rate or power zones from the zone endpoint and parses the returned
 * array into zone objects. The zone list rejects a second zone with an Id already present and
 * keeps its items sorted by ascending threshold. It sorts again on every Add and whenever a zone
 * reports a ThresholdValue change, with a flag that stops nested re-sorts. Update merges
 * downloaded zones into the existing ones by Id.
 */
using alroVel.Api;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using alroVel.Activity;

namespace alroVel.User
{
    public class dravivioApiOperationGetZonesProfile : dravivioApiOperation<IList<dravivioUserZone>>
    {
        dravivioUserZonesSettings.dravivioUserZonesSettingsType zoneType;
        public dravivioApiOperationGetZonesProfile(dravivioUser loggedUser, dravivioUserZonesSettings.dravivioUserZonesSettingsType zoneType): base(loggedUser)
        {
            this.zoneType = zoneType;
        }

        protected override string MethodUri
        {
            get { return "/user/zone"; }
        }

        public dravivioUserZonesSettings.dravivioUserZonesSettingsType ZoneType
        {
            get { return zoneType; }
        }

        protected override void SetUpParameters()
        {
            // The zone type is sent as "heart" or "watt"; any other type sends no zonetypeid
            // parameter.
            switch (zoneType)
            {
                case dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate:
                    parameters.Add(new QueryParameter("zonetypeid", "heart"));
                    break;

                case dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power:
                    parameters.Add(new QueryParameter("zonetypeid", "watt"));
                    break;
            }
        }

        protected override IList<dravivioUserZone> ParseResultArray(JArray jsonArray)
        {
            // Each element of the response array is turned into a zone by ParseZone.
            return dravivioJsonConvertor.ParseList(jsonArray, ParseZone);
        }

        private static dravivioUserZone ParseZone(JObject json)
        {
            var z = new dravivioUserZone();
            z.Id = dravivioJsonConvertor.GetInt(json, "id");
            z.ThresholdValue = dravivioJsonConvertor.GetInt(json, "thresholdvalue");
            var color = dravivioJsonConvertor.GetString(json, "color");
            // A missing or empty color falls back to the default color.
            if (string.IsNullOrEmpty(color))
            {
                z.Color = dravivioUserZone.DefaultColor;
            }
            else
            {
                // The hex string is parsed with radix 16 and the alpha byte is forced to opaque:
                // "ff0000" becomes 0xFFFF0000, which the cast to int turns into -65536.
                var c = dravivioJsonConvertor.ParseInt(color, 16);
                z.ColorValue = (int)((uint)c | 0xff000000);
            }
            return z;
        }
    }

    public class dravivioUserZonesList: dravivioCollectionNotificator<dravivioUserZone>
    {
        /// <summary>
        /// Re-entrancy flag that skips a nested sort while a threshold-triggered sort is running.
        /// </summary>
        private bool thresholdSortLock = false;
        public override void Add(dravivioUserZone item)
        {
            // Adding the same instance again is a no-op, while a different zone with an existing
            // Id throws.
            if (Contains(item)) return;
            if (this.Count(obj => obj.Id == item.Id) > 0)
            {
                throw new InvalidOperationException("This ID is already in list");
            }

            base.Add(item);

            SortZones();
        }

        public dravivioUserZone GetZoneByID(int id)
        {
            foreach (var zone in this)
            {
                if (zone.Id == id)
                {
                    return zone;
                }
            }

            return null;
        }

        public override void Insert(int index, dravivioUserZone item)
        {
            // The index is ignored, because the position comes from sorting by threshold.
            Add(item);
        }

        public void Update(IList<dravivioUserZone> downloaded)
        {
            // Matches downloaded zones to existing ones by Id and calls each zone's Update with
            // its match.
            this.Update(downloaded, z => z.Id, (z, o) => z.Update(o));
        }

        protected override void propChanger_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only threshold changes re-sort; every property change is still passed on to the base
            // handler.
            if (e.PropertyName == "ThresholdValue")
            {
                if (thresholdSortLock) return;
                thresholdSortLock = true;
                try
                {
                    SortZones();
                }
                finally
                {
                    thresholdSortLock = false;
                }
            }
            base.propChanger_PropertyChanged(sender, e);
        }

        private void SortZones()
        {
            // Sorts ascending by threshold under the write lock; e.g. thresholds 150, 120, 170
            // become 120, 150, 170.
            rwLockList.EnterWriteLock();
            internalList.Sort((s1, s2) => s1.ThresholdValue.CompareTo(s2.ThresholdValue));
            rwLockList.ExitWriteLock();
        }
    }
}
