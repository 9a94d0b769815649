using System;
using System.Xml.Serialization;
using alroVel.Api;
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.Training;
using alroVel.User;

namespace alroVel.Activity
{
	/// <summary>
	/// Trida slouzi pro agregaci dat pro listing v rozhrani
	/// atribut Id je serializovany autom. Ostatni atributy se serializuji podle znacek v tride.
	/// </summary>
	public class dravivioActivityInfo {
		/// <summary>
		/// Jedinecny identifikator. Ma zaporne hodnoty pokud aktivita neexistuje na serveru
		/// </summary>
		public int Id { get;set; }

		/// <summary>
		/// Derived from the sign of Id and therefore not serialized. An Id of zero counts as
		/// existing on the server.
		/// </summary>
		[XmlIgnore]
		public bool CreatedLocally {
			get {
				return Id < 0;
			}
		}
		/// <summary>
		/// Nazev aktivity, tedy treninku
		/// </summary>
		public string ActivityName { get;set; }
		/// <summary>
		/// Nazev souboru aktivity se statistikama
		/// </summary>
		[dravivioSynchronizationMark(false)]
		public string DetailFileName { get; set; }
		/// <summary>
		/// Typ treninku
		/// </summary>
		public dravivioTrainingType TrainingType { get;set; }
		/// <summary>
		/// Cas startu aktivity
		/// </summary>
		public DateTime StartTime { get;set; }
		
		/// <summary>
		/// Celkova duarce si presnosti na procenta
		/// </summary>
		public double DurationPrecise { get;set; }

		/// <summary>
		/// Vzdalenost ujeta v metrech
		/// </summary>
		public float Distance { get;set; }
		/// <summary>
		/// TSS aktivity
		/// </summary>
		public double StatisticTSS { get;set; }
		/// <summary>
		/// IF(intensity factor) aktivity
		/// </summary>
		public double StatisticIF { get;set; }
		/// <summary>
		/// Prumerna srdecni frekvence
		/// </summary>
		public double StatisticAverageHeartRate { get;set; }
		/// <summary>
		/// Prumerny vykon 
		/// </summary>
		public double StatisticAveragePower { get;set; }
		/// <summary>
		/// Prumerna rychlost
		/// </summary>
		public double StatisticAverageSpeed { get;set; }

		#region constructors
		public dravivioActivityInfo() {}
		public dravivioActivityInfo(dravivioActivity activity)
			: this()
		{
			// The info is filled from the activity first, then set as the activity's Info, so the
			// activity never holds a half-filled info.
			activity.SetAndUpdateInfo(this);
			activity.Info = this;
		}
		#endregion

		#region Chceki jestli se aktivita muze ukladat
		/// <summary>
		/// Kontroluje, zda je aktivita pro ulozeni vhodna. Nejke aktivity jsou totiz tak kratke, ze nejsou k nicemu
		/// </summary>
		/// <returns>True pokud je aktivita kratsi jak minimalni doba dojezdu</returns>
		public bool IsDurationBellowMin() {
			// Only durations under 30 seconds are rejected; exactly 30 passes.
			return DurationPrecise < 30;
		}
		#endregion

		#region Aktualizacni metody
		/// <summary>
		/// Start times may differ by up to 2 seconds either way, e.g. 10:00:00 matches 10:00:02 but
		/// not 10:00:03.
		/// </summary>
		public bool IsAboutSame(dravivioActivityInfo other) {
			return Math.Abs(StartTime.Subtract(other.StartTime).TotalSeconds) <= 2;
		}

		/// <summary>
		/// Z aktivity stahne informace potrebne pro jeji zobrazeni v listingu a pro statistiky
		/// </summary>
		/// <param name="downloaded">Aktivita, ze ktere byly informace stazeny</param>
		public void Update(dravivioActivityInfo downloaded) {
			dravivioUpdateHelper.UpdateFromObject(this, downloaded);
		}

		public void UpdateFromActivity(dravivioActivity activity) {
			dravivioUpdateHelper.UpdateFromObject(this, activity);
			// These run after the generic copy, so duration and file name always come from the
			// activity itself.
			DurationPrecise = activity.AnyDuration.TotalSeconds;
			DetailFileName = activity.FileName;

			if (activity.Statistic != null) {
				// Each statistic is taken from the activity only while it is still zero, so values
				// already set, such as downloaded ones, are kept. A genuine zero is replaced.
				if (StatisticTSS == 0) {
					StatisticTSS = activity.Statistic.TSS;
				}

				if (StatisticIF == 0) {
					StatisticIF = activity.Statistic.IF;
				}

				if (StatisticAverageHeartRate == 0) {
					StatisticAverageHeartRate = activity.GetAverageValue(dravivioAttribute.HeartRate);
				}

				if (StatisticAveragePower == 0) {
					StatisticAveragePower = activity.GetAverageValue(dravivioAttribute.Power);
				}

				if (StatisticAverageSpeed == 0) {
					StatisticAverageSpeed = activity.GetAverageValue(dravivioAttribute.Speed);
				}
			}
		}
		#endregion
	}
}
