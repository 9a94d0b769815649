/*
 * Uploads the user's profile to /user/profile with a PUT, sending every profile field as a query
 * parameter and reading back a single long. SetUpParameters fills gaps in the user's data with
 * fixed fallbacks so each field is sent, attaches the avatar only when it changed, and adds device
 * details when present. Error code 4010 is treated as ignorable on top of whatever the base
 * already ignores.
 */
using alroVel.Api;
using alroVel.Cache;
using alroVel.IO;
using alroVel.User;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;

namespace alroVel.User
{
	public class dravivioApiOperationUpdateUser : dravivioApiOperation<long>
	{
		private dravivioUser user;
		private string _deviceId;
		private string _deviceName;

		public dravivioApiOperationUpdateUser(dravivioUser user, string deviceId, string deviceName)
			: base(user)
		{
			this.user = user;
			_deviceId = deviceId;
			_deviceName = deviceName;
		}

		protected override string MethodUri
		{
			get
			{
				return "/user/profile";
			}
		}

		protected override HttpMethod HttpMethod
		{
			get
			{
				return HttpMethod.Put;
			}
		}

		protected override void SetUpParameters()
		{
			parameters.Add(new QueryParameter("username", user.UserName));
			// An unset birth date (DateTime.MinValue) is sent as 1980-01-01; otherwise, for
			// example, 5 March 1990 is sent as 1990-03-05.
			parameters.Add(new QueryParameter("birthdate", (user.BirthDate == DateTime.MinValue) ? "1980-01-01" : user.BirthDate.ToString("yyyy-MM-dd")));
			// An empty last name is replaced by the user name, and an empty first name by a dash,
			// so neither is sent empty.
			parameters.Add(new QueryParameter("lastname", string.IsNullOrEmpty(user.LastName) ? user.UserName : user.LastName));
			parameters.Add(new QueryParameter("firstname", string.IsNullOrEmpty(user.FirstName) ? "-" : user.FirstName));
			// Any unit system other than Metric is sent as english-US, just as any gender other
			// than Male is sent as female.
			parameters.Add(new QueryParameter("units", (user.UnitSystem == dravivioUser.dravivioUserUnitSystem.Metric) ? "metric" : "english-US"));
			parameters.Add(new QueryParameter("countryid", string.IsNullOrEmpty(user.CountryCode) ? "us" : user.CountryCode));
			parameters.Add(new QueryParameter("sex", (user.Gender == dravivioUser.dravivioUserGender.Male) ? "male" : "female"));
			parameters.Add(new QueryParameter("weight", dravivioJsonConvertor.Format(user.Weight)));
			parameters.Add(new QueryParameter("height", dravivioJsonConvertor.Format(user.Height)));
			parameters.Add(new QueryParameter("ftp", dravivioJsonConvertor.Format(user.FTP)));
			parameters.Add(new QueryParameter("lang", string.IsNullOrEmpty(user.LanguageCode) ? "en" : user.LanguageCode));
			parameters.Add(new QueryParameter("sportid", dravivioJsonConvertor.Format(user.PreferedSportID)));
			// The avatar bytes are read from the last URL cache instance and sent Base64-encoded,
			// only when the user has an avatar URL and flagged it as changed.
			if (!string.IsNullOrEmpty(user.AvatarURL) && user.AvatarChanged)
			{
				dravivioURLCache urlCache = dravivioURLCache.LastInstance;
				parameters.Add(new QueryParameter("avatar", dravivioEncoder.ToBase64String(urlCache.GetData(user.AvatarURL))));
			}
			if (!string.IsNullOrEmpty(_deviceId))
			{
				parameters.Add(new QueryParameter("deviceid", _deviceId));
			}
			if (!string.IsNullOrEmpty(_deviceName))
			{
				parameters.Add(new QueryParameter("devicename", _deviceName));
			}
			parameters.Add(new QueryParameter("subscriptionversion", "2"));
		}

		/// <summary>
		/// The reply is converted as a whole into a long rather than read from a named field.
		/// </summary>
		protected override long ParseResult(JToken json)
		{
			return dravivioJsonConvertor.GetLong(json, null);
		}

		/// <summary>
		/// An error counts as ignorable when the base says so or when the server returned code
		/// 4010; every other code is not ignored.
		/// </summary>
		public override bool IsErrorIgnored()
		{
			if (base.IsErrorIgnored())
			{
				return true;
			}

			if (this.ErrorCode == 4010)
			{
				return true;
			}

			return false;
		}
	}
}
