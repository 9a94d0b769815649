/*
 * Builds a workout from an API JSON object by reading scalar fields, checking the type against the
 * enum and mapping the certification string to its numeric code. It then parses segments together
 * with their "order" values and adds them sorted, reads instructions only when there is at least
 * one segment, and enables video sync when any segment has a media time. It returns null for a
 * null object or an unknown workout type.
 */
using alroVel.Api;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace alroVel.Workout
{
    public class dravivioWorkoutFactory
    {
        /// <summary>
        /// Pairs each parsed segment with its server "order" value, so segments can be sorted after
        /// parsing whatever their order in the array.
        /// </summary>
        struct SegmentWithOrder
        {
            public dravivioWorkoutSegment segment;
            public int order;
        }

        public static dravivioWorkout CreateWorkoutFromApiResult(JObject json)
        {
            // Casting to object makes this a plain reference check against null.
            if ((object)json == null) return null;
            dravivioWorkout result = new dravivioWorkout();

            result.Id = json.GetInt("id");

            // When "lastupdate" is missing, the workout keeps its current UpdateTimestamp.
            result.UpdateTimestamp = json.GetLong("lastupdate", result.UpdateTimestamp);

            result.UserId = json.GetInt("userid");
            result.UserName = json.GetString("username");

            const string TYPE_ID_KEY = "intervaltypeid";
            int type = json.GetInt(TYPE_ID_KEY);
            // A value of -1, or a value not defined in dravivioWorkoutType, is logged and makes
            // the whole workout null.
            if (type == -1 || !Enum.IsDefined(typeof(dravivioWorkoutType), type))
            {
                dravivioLogger.GetLogger(typeof(dravivioWorkoutFactory)).Error($"Unknown workout type: {type}");
                return null;
            }
            result.Type = (dravivioWorkoutType)type;

            result.Name = json.GetString("name");
            result.Description = json.GetString("description").TrimOrNull();
            result.Rating = json.GetInt("rating");
            result.PreviewVideoURL = json.GetString("preview");
            result.TSS = json.GetFloat("tss");
            result.IF = json.GetFloat("if");
            result.Duration = json.GetFloat("duration");
            result.IsFavourite = json.GetBool("isfavourite", false);

            // "certified" maps to 3 (Certificated), "premium" to 4 (Premium), "verified" to 2 and
            // "poor" to 1, and any other string to 0. A missing key leaves the default of 0.
            string cert = json.GetString("certification");
            if (cert != null)
            {
                switch (cert)
                {
                    case "certified":
                        result.Certification = 3;
                        break;
                    case "premium":
                        result.Certification = 4;
                        break;
                    case "verified":
                        result.Certification = 2;
                        break;
                    case "poor":
                        result.Certification = 1;
                        break;
                    default:
                        result.Certification = 0;
                        break;
                }
            }

            result.VideoURL = json.GetString("videourl");
            result.PromoPictureUrl = json.GetString("promo_picture_url");

            List<SegmentWithOrder> segments = dravivioJsonConvertor.ParseList<SegmentWithOrder>(json["segments"] as JArray, ParseSegmentWithOrder);
            if (segments.Count > 0)
            {
                // Segments are added in ascending "order", so orders 2, 0, 1 in the array are
                // stored as 0, 1, 2.
                result.Segments.AddRange(segments.OrderBy(s => s.order).Select(s => s.segment));

                // Instructions are parsed only inside this branch, so a workout without segments
                // always has an empty Instructions list.
                List<dravivioWorkoutInstruction> instructions = dravivioJsonConvertor.ParseList<dravivioWorkoutInstruction>(json["instructions"] as JArray, ParseInstruction);
                result.Instructions.AddRange(instructions);
            }

            // Video synchronization is enabled when at least one segment has MediaTime greater
            // than 0.
            result.SynchronizeVideo = result.Segments.Any(s => s.MediaTime > 0);
            return result;
        }

        static SegmentWithOrder ParseSegmentWithOrder(JObject json)
        {
            dravivioWorkoutSegment segment = new dravivioWorkoutSegment();
            segment.ID = json.GetInt("id");
            segment.Duration = json.GetFloat("duration");
            segment.Value = json.GetFloat("value");
            // The JSON key "value2" supplies SecondaryValue.
            segment.SecondaryValue = json.GetFloat("value2");
            segment.Text = json.GetString("text");
            segment.MediaTime = json.GetInt("mediatime");
            int order = json.GetInt("order");
            return new SegmentWithOrder() { segment = segment, order = order };
        }

        static dravivioWorkoutInstruction ParseInstruction(JObject json)
        {
            return new dravivioWorkoutInstruction()
            {
                ID = json.GetInt("id"),
                TimeFromStart = json.GetFloat("timefromstart"),
                ShowTimeDuration = json.GetFloat("showtime"),
                Text = json.GetString("text")
            };
        }
    }
}
