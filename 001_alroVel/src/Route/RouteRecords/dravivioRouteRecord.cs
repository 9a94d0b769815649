/*
 * Holds one entry of a route's record list, built from a JSON object by CreateFromApiResult. That
 * method reads each field by its server key and derives power per kilogram from power and weight.
 */
#region

using System;
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;

#endregion

namespace alroVel.Route.RouteRecords
{
	public class dravivioRouteRecord
	{
		/// <summary>
		/// Not read from JSON: it is set from AveragePower divided by the userweight value.
		/// </summary>
		public float AverageWattPerKG
		{
			get { return avgWatKG; }
			set { avgWatKG = value; }
		}

		public string DeviceName
		{
			get { return deviceName; }
			set { deviceName = value; }
		}

		public string UserCareerLevelName
		{
			get { return _userCareerLevelName; }
			set { _userCareerLevelName = value; }
		}

		public int ActivityID
		{
			get { return activityID; }
			set { activityID = value; }
		}

		public string UserCountryCode
		{
			get { return userCountryCode; }
			set { userCountryCode = value; }
		}

		public string UserAvatarURL
		{
			get { return userAvatarURL; }
			set { userAvatarURL = value; }
		}

		public dravivioUser.dravivioUserGender UserGender { get; set; }

		public float AverageHeartRate
		{
			get { return avgHeartRate; }
			set { avgHeartRate = value; }
		}

		public float AveragePower
		{
			get { return avgPower; }
			set { avgPower = value; }
		}

		public float AverageSpeed
		{
			get { return avgSpeed; }
			set { avgSpeed = value; }
		}

		public TimeSpan Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		public DateTime Date
		{
			get { return date; }
			set { date = value; }
		}

		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public int UserID
		{
			get { return userID; }
			set { userID = value; }
		}

		public static dravivioRouteRecord CreateFromApiResult(JObject data)
		{
			var record = new dravivioRouteRecord();
			record.ActivityID = dravivioJsonConvertor.GetInt(data, "workoutid");
            record.UserID = dravivioJsonConvertor.GetInt(data, "userid");
			record.UserName = dravivioJsonConvertor.GetString(data, "username");
			record.date = dravivioJsonConvertor.GetDate(data, "date");
			// Durations arrive in milliseconds, so 3600000 becomes one hour. When "duration" reads
			// as zero, the "time" key is used instead.
			record.Duration = TimeSpan.FromMilliseconds(dravivioJsonConvertor.GetInt(data, "duration"));
			if (record.duration == TimeSpan.Zero)
				record.Duration = TimeSpan.FromMilliseconds(dravivioJsonConvertor.GetInt(data, "time"));
			record.AverageSpeed = dravivioJsonConvertor.GetFloat(data, "speedavg");
			record.AveragePower = dravivioJsonConvertor.GetFloat(data, "poweravg");
			record.AverageHeartRate = dravivioJsonConvertor.GetFloat(data, "heartavg");
            record.deviceName = dravivioJsonConvertor.GetString(data, "devicename");
			record.UserAvatarURL = dravivioJsonConvertor.GetString(data, "useravatar");
			record.UserGender = dravivioUserFactory.ParseGender(data, "usersex");
			record.UserCountryCode = dravivioJsonConvertor.GetString(data, "usercountryid");
			record.UserCareerLevelName = dravivioJsonConvertor.GetString(data, "careerlevel_name");
			// This is float division. 250 W over a userweight of 80 gives 3.125. A weight of 0
			// yields positive infinity, or NaN when power is also 0, rather than an exception.
			record.AverageWattPerKG = record.AveragePower/dravivioJsonConvertor.GetFloat(data, "userweight");
			return record;
		}

		private int userID;
		private string userName;
		private DateTime date;
		private TimeSpan duration;
		private float avgSpeed;
		private float avgPower;
		private float avgHeartRate;
		private string userAvatarURL;
		private string userCountryCode;
		private string _userCareerLevelName;
		private int activityID;
		private string deviceName;
		private float avgWatKG;
	}
}
