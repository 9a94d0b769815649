using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Activity.OldModel
{
	/// <summary>
	/// The values of one attribute of a training record, one every Interval ms; each value carries its index.
	/// </summary>
	[XmlType("Sample")]
	public class TrainingRecordSample
	{
		[XmlAttribute("attribute")]
		public int AttributeID { get; set; }

		[XmlAttribute("interval")]
		public int Interval { get; set; }

		[XmlElement("v")]
		public List<TrainingRecordValue> Values { get; } = new List<TrainingRecordValue>();

		/// <summary>
		/// Index is never set when a value is added. Call this after filling Values so that each
		/// value's "i" attribute matches its position in the list.
		/// </summary>
		public void UpdateIndexes()
		{
			for (int i = 0; i < Values.Count; i++)
				Values[i].Index = i;
		}

		/// <summary>
		/// Values are added in the order of SerializeValues, and every Index stays 0 until
		/// UpdateIndexes runs.
		/// </summary>
		public static TrainingRecordSample fromDravivioActivityTimeseries(dravivioActivityTimeseries timeseries)
		{
			var sample = new TrainingRecordSample { AttributeID = timeseries.AttributeId, Interval = timeseries.Interval };
			foreach (float value in timeseries.SerializeValues)
				sample.Values.Add(new TrainingRecordValue { Value = value });
			return sample;
		}
	}

	public class TrainingRecordValue
	{
		[XmlAttribute("i")]
		public int Index { get; set; }

		[XmlText]
		public float Value { get; set; }
	}

	/// <summary>
	/// A lap of a training record: times in s, distances in m.
	/// </summary>
	[XmlType("Section")]
	public class TrainingRecordSection
	{
		public string Name { get; set; }
		public double Start { get; set; }
		public double End { get; set; }
		public double DistanceStart { get; set; }
		public double DistanceEnd { get; set; }
	}
}
