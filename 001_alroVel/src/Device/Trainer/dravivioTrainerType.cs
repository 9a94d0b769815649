/*
 * Describes one trainer type as read from and written to XML, with its power curve and free-form
 * string parameters packed into a single encrypted Params element. PowerCurve and Parameters are
 * both XmlIgnore, so they travel only through ParametersXml. Reading that property encrypts them,
 * and assigning it decrypts and replaces them. GetFloatParameter and GetParameter read those
 * parameters, and Update merges another instance into this one when a list update matches by Id.
 */
using alroVel.Collections;
using alroVel.IO;
using alroVel.Synchronization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace alroVel.Device.Trainer
{
    [XmlRoot("TrainerType")]
    public class dravivioTrainerType
    {
        public const string BRAND_OTHER = "Other";
        public const int ID_MOCK = -1;

        public static readonly int[] PEDALS_CHECK_TRAINER_IDS = new[] { 133, 117 };
        /// <summary>
        /// Used by IsHotCalibrationSupported as a membership test. Because ID_MOCK is included, any
        /// instance whose Id is -1 reports support.
        /// </summary>
        public static readonly int[] HOT_CALIBRATION_SUPPORT_IDS = new[] { 22, 74, 75, ID_MOCK };

        [XmlAttribute,
        dravivioSynchronizationMark(false)]
        public int Id { get; set; }

        public string Name { get; set; }

        [XmlIgnore]
        public dravivioTrainerTypeClass TrainerClass { get; set; }

        /// <summary>
        /// The stored name is turned back into a class object through GetOrAdd, and a null
        /// TrainerClass reads back as null.
        /// </summary>
        [XmlElement("TrainerClass"), dravivioSynchronizationMark(false)]
        public string TrainerClassStr
        {
            get { return TrainerClass?.Name; }
            set { TrainerClass = dravivioTrainerTypeClass.GetOrAdd(value); }
        }

        public string Brand { get; set; }

        public string ResistanceLevel { get; set; }

        public bool Featured { get; set; }

        public bool IsHotCalibrationSupported
        {
            get { return HOT_CALIBRATION_SUPPORT_IDS.Contains(Id); }
        }

        [XmlIgnore]
        public double[] PowerCurve { get; set; }

        [XmlIgnore]
        public IReadOnlyDictionary<string, string> Parameters { get; set; }

        [XmlElement("Params"),
        dravivioSynchronizationMark(false),
        DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string ParametersXml
        {
            get
            {
                // Returns null, so no Params element is written, only when both the curve and the
                // parameters are null or empty. If either one has data, both are encrypted
                // together.
                if ((((PowerCurve == null) || (PowerCurve.Length == 0))
                     && ((Parameters == null) || (Parameters.Count <= 0))))
                {
                    return null;
                }
                var parameters = (Parameters == null) ? null : Parameters.ToArray();
                return dravivioSaveCryptor.EncryptObject(Tuple.Create(PowerCurve, parameters));
            }
            set
            {
                if (value == null)
                {
                    PowerCurve = null;
                    Parameters = null;
                }
                else
                {
                    // The value must decrypt to the same tuple shape the getter encrypts. A null
                    // result is rejected by CheckNotNull before either property changes.
                    var t = dravivioSaveCryptor.DecryptObject<Tuple<double[], KeyValuePair<string, string>[]>>(value);
                    Preconditions.CheckNotNull(t, "Params cannot be null");
                    PowerCurve = t.Item1;
                    Parameters = t.Item2.KeyValuePairToDictionary();
                }
            }
        }

        public string GetFullName(bool resistanceLevel = true)
        {
            var sb = new StringBuilder();
            sb.Append(Brand);

            // Avoids repeating the brand: Brand X, Name Y and ResistanceLevel 3 give "X Y 3",
            // while a Name equal to Brand gives "X 3". Passing false drops the level.
            if (Brand != Name)
                sb.Append(" ").Append(Name);

            if (resistanceLevel && !string.IsNullOrEmpty(ResistanceLevel))
                sb.Append(" ").Append(ResistanceLevel);
            return sb.ToString();
        }

        #region Parameters

        public float GetFloatParameter(string parameterName)
        {
            float result = 0;
            if (!Parameters.ContainsKey(parameterName))
            {
                throw new FormatException(
                         string.Format("Trainer parameter missing trainertype:{0} parameter:{1}", Name, parameterName));
            }
            // Parses with invariant culture and NumberStyles.Float. "1.5" and "1e3" parse (the
            // latter to 1000), but "1,5" fails and throws the second FormatException, which is
            // distinct from the missing-key one.
            if (!float.TryParse(GetParameter(parameterName), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                throw new FormatException(
                         string.Format("Trainer parameter parse error trainertype:{0} parameter:{1}", Name, parameterName));
            }
            return result;
        }

        public string GetParameter(string key)
        {
            return Parameters?.GetValueOrDefault(key);
        }

        #endregion

        public void Update(dravivioTrainerType other)
        {
            dravivioUpdateHelper.UpdateFromObject(this, other);
        }
    }
}
