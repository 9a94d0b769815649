/*
 * Converts local users and recorded virtual partners into the rider payloads sent to the AR side.
 * CreateRider copies profile, bike, zone and activity-file data from the training user, and
 * CreateOnlineRider adds a starting distance on top of that. CreateVirtualRider builds a rider
 * from a route record plus the recorded activity's timeseries. The static helpers turn zone
 * settings into parallel arrays and turn timeseries into tagged sample blocks.
 */
using log4net;

using alroVel;
using alroVel.Training.AR;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using alroVel.OnlineRace;
using alroVel.User.Bike;

using EvriNia.AR.Shared.Data;
using Caliburn.Micro;
using alroVel.Route.RouteVideo;
using System.Linq;
using alroVel.Route;
using alroVel.Route.RouteRecords;
using EvriNia.Routes;
using EvriNia.AR.Shared;
using alroVel.Route.RoutePoint;
using alroVel.Route.SplitResult;
using System.Collections.Generic;
using alroVel.Activity;

namespace EvriNia.AR
{
    public class RiderDataFactory
    {
        public RiderDataFactory()
        {
            
        }

        public AddRiderData CreateRider(dravivioTrainingARLocalUser trainingUser)
        {
            dravivioUser user = trainingUser.User;

            // Gender is sent as its integer enum value.
            AddRiderData rider = new AddRiderData()
            {
                ID = user.Id,
                name = user.UserName,
                country = user.CountryCode,
                avatarUrl = user.AvatarURL,
                bikeWeight = user.Bike.Weight,
                weight = user.Weight,
                sex = (int) user.Gender,
                ftp = user.FTP
            };

            // Gear count and selected index are filled only when the trainer supports gearing;
            // otherwise both keep their default of 0.
            if (user.DeviceManager.Trainer.SupportGearing)
            {
                rider.bikeGearCount = user.Bike.Gears.Count;
                rider.bikeGear = user.Bike.Gears.SelectedGearIndex;
            }

            rider.heartRateZones = ConvertUserZones(user.GetHeartRateZones());
            rider.powerZones = ConvertUserZones(user.GetPowerZones());

            rider.warmupFilePath = trainingUser.WarmUpActivityFile;
            rider.cooldownFilePath = trainingUser.CoolDownActivityFile;
            rider.mainTrainingFilePath = trainingUser.MainActivityFile;

            return rider;
        }
        
        public AddRiderData CreateOnlineRider(dravivioTrainingARLocalUser trainingUser, dravivioOnlineRider onlineRider)
        {
            AddRiderData rider = CreateRider(trainingUser);
            // Everything else matches CreateRider; only the starting distance comes from the
            // online rider, so a rider from plain CreateRider starts at 0.
            rider.initialDistance = onlineRider.Distance;
            return rider;
        }

        public AddVirtualRiderData CreateVirtualRider(VirtualPartnerHolder virtualPartner)
        {
            // Identity and profile come from the route record, while FTP comes from the recorded
            // activity.
            dravivioRouteRecord record = virtualPartner.RouteRecord;

            AddVirtualRiderData rider = new AddVirtualRiderData()
            {
                ID = record.UserID,
                name = record.UserName,
                country = record.UserCountryCode,
                avatarUrl = record.UserAvatarURL,
                sex = (int)record.UserGender,
            };

            dravivioActivity activity = virtualPartner.Activity;
            rider.ftp = activity.UserFtp;

            List<VirtualRiderSamples> samples = new List<VirtualRiderSamples>();

            // Five attributes are tried in this order. One the activity has no timeseries for is
            // skipped, so samples may hold fewer than five entries, or none.
            dravivioAttribute[] attributes = { dravivioAttribute.Power, dravivioAttribute.Speed, dravivioAttribute.Distance, dravivioAttribute.Cadence, dravivioAttribute.HeartRate };
            foreach (dravivioAttribute attribute in attributes)
            {
                VirtualRiderSamples s = CreateVirtualRiderSamples(activity.GetTimeseries(attribute));
                if (s != null)
                    samples.Add(s);
            }

            rider.samples = samples.ToArray();


            return rider;
        }
        
        /// <summary>
        /// Builds two arrays of the same length, indexed by zone: limits[i] is the zone's threshold
        /// and colors[i] is its color.
        /// </summary>
        private static Zones ConvertUserZones(dravivioUserZonesSettings userZones)
        {
            Zones z = new Zones();
            
            z.colors = new Zones.Color[userZones.Zones.Count];
            z.limits = new double[userZones.Zones.Count];

            for(int i=0;i < userZones.Zones.Count;i++)
            {
                z.colors[i] = new Zones.Color();
                // Byte channels are scaled to 0–1, for example 255 → 1.0 and 128 → about 0.502;
                // alpha is always 1.
                z.colors[i].r = userZones.Zones[i].Color.R/255.0f;
                z.colors[i].g = userZones.Zones[i].Color.G/255.0f;
                z.colors[i].b = userZones.Zones[i].Color.B/255.0f;
                z.colors[i].a = 1.0f;
                z.limits[i] = userZones.Zones[i].ThresholdValue;
            }

            return z;
        }
        
        private static VirtualRiderSamples CreateVirtualRiderSamples(dravivioActivityTimeseries timeseries)
        {
            // A missing timeseries yields null, which CreateVirtualRider leaves out of the
            // samples.
            if (timeseries == null)
                return null;

            // The attribute tags the block so the receiver can tell which series the float array
            // holds.
            VirtualRiderSamples s = new VirtualRiderSamples()
            {
                type = timeseries.Attribute,
                data = timeseries.SerializeValues
            };

            return s;
        }
    }
}
