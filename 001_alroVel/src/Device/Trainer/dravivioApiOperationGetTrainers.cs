/*
 * Fetches the trainer catalogue from the "utility/trainers" endpoint and turns each JSON object in
 * the response array into a dravivioTrainerType. The base operation passes the array to
 * ParseResultArray, which maps every element through ParseTrainer. The power-curve and parameter
 * helpers return null rather than an empty collection, so callers see null when a trainer has no
 * curve or no parameters.
 */
using alroVel.Api;
using alroVel.User;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace alroVel.Device.Trainer
{
	public class dravivioApiOperationGetTrainers : dravivioApiOperation<List<dravivioTrainerType>>
	{
		protected override string MethodUri => "utility/trainers";

		public dravivioApiOperationGetTrainers(dravivioUser loggedUser) : base(loggedUser)
		{
		}

		protected override List<dravivioTrainerType> ParseResultArray(JArray jsonArray)
		{
			return dravivioJsonConvertor.ParseList(jsonArray, ParseTrainer);
		}

		private dravivioTrainerType ParseTrainer(JObject json)
		{
			// Missing keys fall back to the defaults passed here: Id 0, Featured false, null for
			// the strings.
			var fItem = new dravivioTrainerType {
				Id = dravivioJsonConvertor.GetInt(json, "id", 0),
				Name = dravivioJsonConvertor.GetString(json, "name", null),
				PowerCurve = ParseTrainerPowerCurve(json["powercurve"] as JArray),
				Parameters = ParseTrainerParameters(json["parameters"] as JObject),
				ResistanceLevel = dravivioJsonConvertor.GetString(json, "resistancelevel", null),
				TrainerClassStr = dravivioJsonConvertor.GetString(json, "trainerclass", null),
				Brand = dravivioJsonConvertor.GetString(json, "brand", null),
				Featured = dravivioJsonConvertor.GetBool(json, "featured", false)
			};
			return fItem;
		}

		/// <summary>
		/// Each array element is read as a double with default 0; an array that yields no elements
		/// gives null, so callers must treat null as "no power curve".
		/// </summary>
		private double[] ParseTrainerPowerCurve(JArray jsonArray)
		{
			var list = dravivioJsonConvertor.ParseListToken(jsonArray, o => dravivioJsonConvertor.GetDouble(o, null, 0));
			if (list.Count > 0)
				return list.ToArray();
			else
				return null;
		}

		private Dictionary<string, string> ParseTrainerParameters(JObject json)
		{
			// A missing or empty "parameters" object gives null; otherwise ToObject converts every
			// value to a string keyed by its property name.
			if (json == null || json.Count <= 0)
				return null;
			else
				return json.ToObject<Dictionary<string, string>>();
		}
	}
}
