/*
 * Builds activity objects from JSON in two shapes: server API results and AR imports. Both paths
 * start in ParseCommonActivityProperties, which fills the shared fields and laps and attaches an
 * empty statistic. The API path then copies the server's precomputed aggregates, peaks, surges,
 * zones and totals into that statistic. The import path adds pauses and time series and lets
 * RecomputeAll derive the statistics from the data. ParseJsonTimeseries serves both paths and
 * drops series it cannot use, while CreateActivityInfoFromApiResult builds only the lighter
 * listing record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Activity.Statistic;
using alroVel.Api;
using alroVel.Training;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Activity
{
	/// <summary>
	/// Tovarna pro komponovani aktivity ze vsech zdroju
	/// </summary>
	public static class dravivioActivityFactory
	{
		/// <summary>
		/// Sample value that ParseJsonTimeseries replaces with NaN in every series except API speed
		/// series, which are only rescaled.
		/// </summary>
		private const float ArTrainingInvalidValue = -99999;

		/// <summary>
		/// Fills only the listing fields: the averages come from aggregates and TSS and IF from
		/// totals, and every other entry in those arrays is ignored.
		/// </summary>
		public static dravivioActivityInfo CreateActivityInfoFromApiResult(JObject json)
		{
			dravivioActivityInfo info = new dravivioActivityInfo {
				Id = dravivioJsonConvertor.GetInt(json, "workoutid"),
				DurationPrecise = dravivioJsonConvertor.GetDouble(json, "duration"),
				Distance = dravivioJsonConvertor.GetFloat(json, "distance"),
				ActivityName = dravivioJsonConvertor.GetString(json, "title"),
				StartTime = dravivioJsonConvertor.GetDateTimeLocal(json, "starttime"),
				TrainingType = (dravivioTrainingType)dravivioJsonConvertor.GetInt(json, "activitysourcetype"),
			};

			// aggregates
			foreach (JObject obj in (JArray)json["aggregates"]) {
				int id = dravivioJsonConvertor.GetInt(obj, "aggregateid");
				int avg = dravivioJsonConvertor.GetInt(obj, "avg");
				SetAggregateValue(id, avg, info);
			}

			// totals
			foreach (JObject obj in (JArray)json["totals"]) {
				int id = dravivioJsonConvertor.GetInt(obj, "totalid");
				// Only totals 56 and 57 are read, into TSS and IF. A total absent from the array
				// leaves its field at 0, which UpdateFromActivity treats as unset and later fills
				// from the activity's statistic.
				if (id == 56)
					info.StatisticTSS = dravivioJsonConvertor.GetFloat(obj, "value");
				if (id == 57)
					info.StatisticIF = dravivioJsonConvertor.GetFloat(obj, "value");
			}

			return info;
		}

		/// <summary>
		/// Na zakladne JSON pozadavku na statistiky poskladaji aktivitu
		/// </summary>
		/// <param name="json">Json pozadavek na statistiky</param>
		/// <returns>Trida obsahujici statistiky</returns>
		public static dravivioActivity ParseActivityFromApiResult(JObject json)
		{
			// Unlike ParseActivityFromAR, this path sets the state to Finished and copies
			// statistics from the server instead of recomputing them.
			dravivioActivity activity = ParseCommonActivityProperties(json);
			activity.State = dravivioActivityState.Finished;
			activity.Id = dravivioJsonConvertor.GetInt(json, "workoutid");

			// aggregates
			foreach (JToken aggregateToken in (JArray)json["aggregates"]) {
				dravivioAttributeStatistic aggregate = CreateStatisticFromApiResult(aggregateToken as JObject);
				// Each aggregate is stored under its attribute.
				activity.Statistic.AttributesStatistics.Add(aggregate.Attribute, aggregate);
			}
			// peak np.+-
			JArray peakPowers = (JArray)json["peakPower"];
			// Always adds seven peaks, all zero when the array does not hold exactly seven
			// entries; CreateFTPTestResult relies on this order.
			activity.Statistic.PowerPeaks.AddRange(CreatePeakValuesFromApiResult(peakPowers));
			// surges
			JArray surges = (JArray)json["surge"];
			// Always adds four surge entries, in the same way.
			activity.Statistic.PowerSurges.AddRange(CreateSurgesFromApiResult(surges));
			// zony nemusi byt vzdy dostupne
			JObject zonesObj = json["zones"] as JObject;
			// When zones exist but the power or hr array is absent, that zone statistic is set to
			// null rather than left as it was.
			if (zonesObj != null) {
				activity.Statistic.PowerZonesStatistic = CreateZoneStatisticFromApiResult(
					dravivioUserZonesSettings.dravivioUserZonesSettingsType.Power,
					zonesObj["power"] as JArray
				);
				activity.Statistic.HeartRateZonesStatistic = CreateZoneStatisticFromApiResult(
					dravivioUserZonesSettings.dravivioUserZonesSettingsType.HeartRate,
					zonesObj["hr"] as JArray
				);
			}

			// right after creating activity values has to be loaded
			JArray timeseriesArray = (JArray)dravivioJsonConvertor.ParseEncodedJson(dravivioJsonConvertor.GetString(json, "timeseries"));
			// The time series arrive as an encoded string and are decoded first; series that
			// ParseJsonTimeseries rejects with null are skipped.
			foreach (JObject timeseriesObject in timeseriesArray) {
				dravivioActivityTimeseries timeseries = ParseJsonTimeseries(timeseriesObject, false);
				if (timeseries != null) {
					activity.Timeseries.Add(timeseries);
				}
			}

			// statistiky pro ukladani
			JArray totals = (JArray)json["totals"];

			// These copies need the fields set by ParseCommonActivityProperties, and CountedTime
			// needs the time series loaded above, so this block has to stay after the timeseries
			// loop.
			activity.Statistic.UserFTP = activity.UserFtp;
			activity.Statistic.UserWeight = activity.UserWeight;
			activity.Statistic.CountedTime = activity.TimeseriesDuration();
			// The counter has to exist before the totals loop, because totals 53 to 55 write into
			// it.
			activity.Statistic.PowerNormalizeCounter = new dravivioActivityNormalizeValue {
				Attribute = dravivioAttribute.Power
			};
			
			foreach (JObject total in totals) {
				int id = dravivioJsonConvertor.GetInt(total, "totalid");
				if (id == 52) {
					// Total 52 is multiplied by 1000, so 12 becomes 12000.
					activity.Statistic.PowerSum = dravivioJsonConvertor.GetInt(total, "value") * 1000;
				}
				if (id == 53) {
					activity.Statistic.PowerNormalizeCounter.NormalizedValue = dravivioJsonConvertor.GetFloat(total, "value");
				}
				if (id == 54) {
					activity.Statistic.PowerNormalizeCounter.ZeroValueTime = TimeSpan.FromSeconds(dravivioJsonConvertor.GetInt(total, "value"));
				}
				if (id == 55) {
					// Total 55 is scaled by 100, so 0.25 becomes 25.
					activity.Statistic.PowerNormalizeCounter.ZeroValueTimePercent = dravivioJsonConvertor.GetFloat(total, "value") * 100;
				}
			}

			//FTP test
			if (activity.TrainingType == dravivioTrainingType.FTPTest) {
				// Success is true only when the fifth peak (20 minutes) is above zero, and
				// NewValue truncates that peak, so 251.8 gives 251. When the peaks were filled
				// with zeros, the test counts as failed.
				if (activity.Statistic?.PowerPeaks != null) {
					activity.FTPResult = CreateFTPTestResult(activity);
				}
			}

			return activity;
		}

		public static dravivioActivity ParseActivityFromAR(JObject json, dravivioUser user) {
			dravivioActivity activity = ParseCommonActivityProperties(json);
			activity.Owner = user;
			activity.State = dravivioActivityState.Import;

			// The pauses and time series come straight from the JSON. The series are parsed with
			// fromUnity true, so speed is not rescaled, and RecomputeAll derives all statistics
			// only after every series has been added.
			activity.Pauses = ParsePauses((JArray)json["trainingPauses"]);

			// timeseries
			foreach (JToken timeseriesToken in (JArray)json["timeseries"]) {
				dravivioActivityTimeseries timeseries = ParseJsonTimeseries(timeseriesToken as JObject, true);
				if (timeseries != null) {
					activity.Timeseries.Add(timeseries);
				}
			}

			// statistiky
			activity.Statistic.RecomputeAll(activity, user);

			return activity;
		}

		/// <summary>
		/// Takes a snapshot of the user's current devices. TrainerType stays null when there is no
		/// trainer or the trainer has no type, and each device yields one sensor entry with its
		/// supported attributes as integer codes.
		/// </summary>
		public static dravivioActivity.dravivioStatistic CreateActivityStatistics(dravivioUser user, bool isAr) {
			dravivioActivity.dravivioStatistic activityStatistics = new dravivioActivity.dravivioStatistic();
			activityStatistics.IsAR = isAr;
			activityStatistics.TrainerType = user.DeviceManager.Trainer?.TrainerType?.Id;
			activityStatistics.Sensors = new List<dravivioActivity.dravivioActivityStatisticDevice>();
			foreach(var device in user.DeviceManager.Devices) {
				dravivioActivity.dravivioActivityStatisticDevice deviceData = new dravivioActivity.dravivioActivityStatisticDevice();
				deviceData.Id = device.DeviceInfo.GetActivityStatisticID();
				deviceData.DeviceName = device.DeviceInfo.Name;
				deviceData.IsTrainer = device.DeviceInfo.IsTrainer;
				deviceData.Protocol = device.DeviceInfo.GetActivityStatisticProtocol();
				deviceData.Attributes = device.DeviceInfo.SupportedAttributes.Select(x => (int)x).ToArray();
				activityStatistics.Sensors.Add(deviceData);
			}
			return activityStatistics;
		}
		
		/// <summary>
		/// Nastavi novou agregatni hodnotu
		/// </summary>
		/// <param name="aggId">ID hodnoty</param>
		/// <param name="avgValue">Nastavovana hodnota</param>
		/// <param name="info">Instance activity pro aktualizaci hodnot</param>
		static void SetAggregateValue(int aggId, float avgValue, dravivioActivityInfo info) {
			// The aggregate id is cast to dravivioAttribute, and ids for other attributes are
			// ignored. Speed is divided by 3.6, so 36 becomes 10.
			switch ((dravivioAttribute)aggId) {
			case dravivioAttribute.HeartRate:
				info.StatisticAverageHeartRate = avgValue;
				break;
			case dravivioAttribute.Power:
				info.StatisticAveragePower = avgValue;
				break;
			case dravivioAttribute.Speed:
				info.StatisticAverageSpeed = avgValue / 3.6f;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Vytvori novou instanci atributove statistiky
		/// </summary>
		/// <returns>Statistika z JSON zadosti</returns>
		static dravivioAttributeStatistic CreateStatisticFromApiResult(JObject json) {
			int id = dravivioJsonConvertor.GetInt(json, "aggregateid");
			float min = dravivioJsonConvertor.GetFloat(json, "min");
			float max = dravivioJsonConvertor.GetFloat(json, "max");
			float avg = dravivioJsonConvertor.GetFloat(json, "avg");

			// load and convert stats
			dravivioAttributeStatistic statistic = new dravivioAttributeStatistic {
				Attribute = (dravivioAttribute)id,
				Min = min,
				Max = max,
				Avg = avg,
			};

			// Min, max and average speed are all divided by 3.6, as in SetAggregateValue, so a max
			// of 54 becomes 15.
			if (statistic.Attribute == dravivioAttribute.Speed) {
				// speed has to be converted to km/h
				statistic.Avg = statistic.Avg / 3.6f;
				statistic.Max = statistic.Max / 3.6f;
				statistic.Min = statistic.Min / 3.6f;
			}
			return statistic;
		}

		/// <summary>
		/// Vytvori novou instanci statistiky casu v zonach
		/// </summary>
		/// <returns>Vytvorena statistika z JSON zadosti</returns>
		static dravivioActivityZoneStatistic CreateZoneStatisticFromApiResult(dravivioUserZonesSettings.dravivioUserZonesSettingsType type, JArray jsonArray) {
			if (jsonArray == null)
				return null;

			// The statistic gets one slot per array entry, in array order. Each value is truncated
			// to int, so 95.7 gives 95.
			var stats = new dravivioActivityZoneStatistic(type, jsonArray.Count);
			for (int i = 0; i < jsonArray.Count; i++) {
				stats.TimeInZones[i] = (int)dravivioJsonConvertor.GetFloat(jsonArray[i], null);
			}

			return stats;
		}

		/// <summary>
		/// Z JSON spocte statistiky pro peak p.+- za 5s, 30s, 1 min, 5 min, 20 min, 30 min, 60 min
		/// </summary>
		/// <param name="json">Data pro nacitani z JSONu, jsou indexovana poradim od 0 do 6</param>
		/// <returns>Seznam peak hodnot pro dany trenink pro kazdou hlidanou peak hodnotu</returns>
		static List<dravivioActivityPeakValue> CreatePeakValuesFromApiResult(JArray json) {
			List<string> stringPeaks = new List<string>();
			List<dravivioActivityPeakValue> peakValues = new List<dravivioActivityPeakValue>();
			// Any count other than seven is treated as missing data and gives seven zero peaks
			// through the "0 " placeholder.
			if (json.Count != 7) {
				for (int i = 0; i < 7; i++) {
					stringPeaks.Add("0 ");
				}
			} else {
				// Each entry is read under its own key, and the order fixes the index: 0 = 5 s, 1
				// = 30 s, 2 = 1 min, 3 = 5 min, 4 = 20 min, 5 = 30 min, 6 = 60 min.
				string peakValue = dravivioJsonConvertor.GetString(json[0] as JObject, "5 second PP");
				stringPeaks.Add(peakValue);
				peakValue = dravivioJsonConvertor.GetString(json[1] as JObject, "30 second PP");
				stringPeaks.Add(peakValue);
				peakValue = dravivioJsonConvertor.GetString(json[2] as JObject, "1 minute PP");
				stringPeaks.Add(peakValue);
				peakValue = dravivioJsonConvertor.GetString(json[3] as JObject, "5 minute PP");
				stringPeaks.Add(peakValue);
				peakValue = dravivioJsonConvertor.GetString(json[4] as JObject, "20 minute PP");
				stringPeaks.Add(peakValue);
				peakValue = dravivioJsonConvertor.GetString(json[5] as JObject, "30 minute PP");
				stringPeaks.Add(peakValue);
				peakValue = dravivioJsonConvertor.GetString(json[6] as JObject, "60 minute PP");
				stringPeaks.Add(peakValue);
			}
			foreach (string ration in stringPeaks) {
				// Only the text before the first space is parsed, with invariant culture so that a
				// dot is the decimal separator; "0 " gives 0 and "187.5 x" gives 187.5.
				peakValues.Add(new dravivioActivityPeakValue() {
					PeakValue = Convert.ToDouble(ration.Split(' ')[0], CultureInfo.InvariantCulture),
				});
			}

			return peakValues;
		}

		/// <summary>
		/// Z JSON nacte pocty surges
		/// </summary>
		static List<dravivioActivitySurge> CreateSurgesFromApiResult(JArray json) {
			List<dravivioActivitySurge> surgesResults = new List<dravivioActivitySurge>();
			// Any count other than four gives four zero surges.
			if (json.Count != 4) {
				for (int i = 0; i < 4; i++) {
					surgesResults.Add(new dravivioActivitySurge() {
						SurgesCount = 0
					});
				}
			} else {
				for (int i = 0; i < 4; i++) {
					var surgeToken = json[i];
					// The name of the entry's first property is used as the key, so the count is
					// read whatever that name is.
					var surgeCount = dravivioJsonConvertor.GetInt(surgeToken, (surgeToken.First as JProperty).Name);
					surgesResults.Add(new dravivioActivitySurge() {
						SurgesCount = surgeCount,
					});
				}
			}
			return surgesResults;
		}
		#region helper metody	
		/// <summary>
		/// Zpracuje JSON objekt odeslany API
		/// </summary>
		/// <param name="json">JSON objekt pro zpracovani</param>
		/// <returns>Zpracovany usek</returns>
		static private dravivioActivityLap CreateLapFromApiResult(JObject json) {
			// Only times and title are read, so the lap's distances stay 0.
			dravivioActivityLap lap = new dravivioActivityLap {
				StartTime = dravivioJsonConvertor.GetDouble(json, "starttime"),
				EndTime = dravivioJsonConvertor.GetDouble(json, "endtime"),
				Name = dravivioJsonConvertor.GetString(json, "laptitle")
			};
			return lap;
		}

		/// <summary>
		/// Parsuje common vlastnosti aktivity a vraci aktivitu bez statistik
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		private static dravivioActivity ParseCommonActivityProperties(JObject json) {
			// DurationPrecise becomes a TimeSpan counted in seconds, so 90.5 gives 1 minute 30.5
			// seconds.
			dravivioActivity activity = new dravivioActivity {
				UserId = dravivioJsonConvertor.GetInt(json, "userid"),
				SportId = dravivioJsonConvertor.GetInt(json, "sportid"),
				VirtualRouteId = dravivioJsonConvertor.GetInt(json, "virtualrouteid"),
				IntervalId = dravivioJsonConvertor.GetInt(json, "intervalid"),
				StartTime = dravivioJsonConvertor.GetDateTimeLocal(json, "starttime"),
				DurationPrecise = TimeSpan.FromSeconds(dravivioJsonConvertor.GetFloat(json, "duration")),
				Distance = dravivioJsonConvertor.GetFloat(json, "distance"),
				DeviceType = dravivioJsonConvertor.GetString(json, "devicetype"),
				UserWeight = dravivioJsonConvertor.GetFloat(json, "currentweight"),
				UserFtp = dravivioJsonConvertor.GetFloat(json, "currentftp"),
				ActivityName = dravivioJsonConvertor.GetString(json, "title"),
				RaceRecord = dravivioJsonConvertor.GetBool(json, "raceMode"),
				TrainingType = (dravivioTrainingType)dravivioJsonConvertor.GetInt(json, "activitysourcetype"),
				NetRaceID = dravivioJsonConvertor.GetInt(json, "onlineraceid")
			};

			//laps
			List<dravivioActivityLap> laps = dravivioJsonConvertor.ParseList(json["laps"] as JArray, lap => CreateLapFromApiResult(lap));
			// Laps are appended, and the statistic is a fresh empty instance that each caller
			// fills in its own way.
			activity.Laps.AddRange(laps);

			//statistiky
			activity.Statistic = new dravivioActivityStatistic();
			return activity;
		}

		private static List<dravivioActivityPause> ParsePauses(JArray pauses) {
			var result = new List<dravivioActivityPause>();
			foreach (var pause in pauses) {
				// Each pause takes its start as an int and its duration as a double.
				result.Add(new dravivioActivityPause() {
					Start = (int)pause["startTime"],
					Duration = (double)pause["duration"],
				});
			}
			return result;
		}
		/// <summary>
		/// Vytvori vysledek FTP testu
		/// </summary>
		/// <param name="activity">Aktivita, pro ktere je testu proveden</param>
		/// <returns>Vysledek FTP testu</returns>
		private static dravivioActivityFTPResult CreateFTPTestResult(dravivioActivity activity) {
			// index 4 = 20 minute peak
			return new dravivioActivityFTPResult() {
				Success = activity.Statistic.PowerPeaks[4].PeakValue > 0,
				NewValue = (int)(activity.Statistic.PowerPeaks[4].PeakValue)
			};
		}

		/// <summary>
		/// Returns null, which both callers skip, when the attribute id is 1000 or more or the data
		/// array is empty.
		/// </summary>
		private static dravivioActivityTimeseries ParseJsonTimeseries(JObject json, bool fromUnity) {
			JObject meta = (JObject)json["meta"];

			dravivioActivityTimeseries data = new dravivioActivityTimeseries();
			data.AttributeId = dravivioJsonConvertor.GetInt(meta, "atributeid");

			// nemame jeste postup jak za behu vypocitavat attributy velke az 1000
			if (data.AttributeId >= 1000) {
				return null;
			}

			data.Interval = dravivioJsonConvertor.GetInt(meta, "interval");

			// data
			JArray dataArray = (JArray)json["data"];
			if (!dataArray.Any()) {
				// misconfigured row - empty payload
				return null;
			}
			// parsovani
			var values = dataArray.Select(x => dravivioJsonConvertor.GetFloat(x, null));
			// Only API speed series are divided by 3.6. Every other series, including all
			// fromUnity ones, has the invalid marker replaced by NaN instead.
			if (data.Attribute == dravivioAttribute.Speed && !fromUnity) {
				data.AddValueRange(values.Select(o => o / 3.6f));
			} else {
				data.AddValueRange(values.Select(v => v == ArTrainingInvalidValue ? Single.NaN : v));
			}

			return data;
		}
		#endregion
	}
}
