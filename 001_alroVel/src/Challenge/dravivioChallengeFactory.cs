/*
 * Turns server JSON into challenge info objects. ParseChallengeInfos hands each array element to
 * ParseChallengeInfo through the shared JSON convertor. ParseChallengeInfo fills the scalar
 * fields, maps the status text, then builds the friend ID array and the segment array, calling
 * ParseSegmentInfo for each segment entry. All methods are static and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using Newtonsoft.Json.Linq;

namespace alroVel.Challenge {
  public static class dravivioChallengeFactory {
    public static List<dravivioChallengeInfo> ParseChallengeInfos(JArray jsonArray) {
      return dravivioJsonConvertor.ParseList(jsonArray, json => ParseChallengeInfo(json));
    }

    public static dravivioChallengeInfo ParseChallengeInfo(JObject json) {
      // A null object yields null rather than an empty info.
      if (json == null) return null;
      dravivioChallengeInfo info = new dravivioChallengeInfo();
      info.ID = dravivioJsonConvertor.GetInt(json, "id", 0);
      info.Closed = dravivioJsonConvertor.GetBool(json, "closed", false);
      info.DateFrom = dravivioJsonConvertor.GetDateTime(json, "datefrom", default(DateTime), true);
      info.DateTo = dravivioJsonConvertor.GetDateTime(json, "dateto", default(DateTime), true);
      info.Description = dravivioJsonConvertor.GetString(json, "description", null);
      info.DetailURL = dravivioJsonConvertor.GetString(json, "url", null);
      info.IsCompleted = dravivioJsonConvertor.GetBool(json, "iscompleted", false);
      info.IsSigned = dravivioJsonConvertor.GetBool(json, "issigned", false);
      info.LogoURL = dravivioJsonConvertor.GetString(json, "logo", null);
      info.RacersCount = dravivioJsonConvertor.GetInt(json, "racerscount", 0);
      info.RulesDescription = dravivioJsonConvertor.GetString(json, "challengerules", null);
      info.ShortDescription = dravivioJsonConvertor.GetString(json, "descshort", null);

      // Lower-casing and trimming make the match tolerant, so " Planned " becomes "planned". Any
      // other text, including an empty or absent status, falls through to finished.
      string status = dravivioJsonConvertor.GetString(json, "status", "").ToLower().Trim();
      if (status == "planned") {
        info.Status = dravivioChallengeStatus.planned;
      } else {
        if (status == "actual") {
          info.Status = dravivioChallengeStatus.actual;
        } else {
          info.Status = dravivioChallengeStatus.finished;
        }
      }

      info.Title = dravivioJsonConvertor.GetString(json, "title", null);
      // The integer is cast straight to the enum, so an unknown type number is kept as an unnamed
      // enum value instead of failing.
      info.Type = (dravivioChallengeType) dravivioJsonConvertor.GetInt(json, "typeid", 0);

      // The as cast gives null when friends is missing or is not an array. The convertor reads
      // each token itself as an int, so it is passed a null key.
      JArray friends = json["friends"] as JArray;
      var friendsList = dravivioJsonConvertor.ParseListToken(friends, t => dravivioJsonConvertor.GetInt(t, null, 0));
      info.FriendsIDs = friendsList.ToArray();

      // Segments arrive as a JSON object rather than an array, so the dictionary-style reader is
      // used, with ParseSegmentInfo as the per-entry parser.
      JObject segments = json["segments"] as JObject;
      var segmentsList = dravivioJsonConvertor.ParseDictLikeList(segments, new Func<JObject, dravivioChallengeSegmentInfo>(ParseSegmentInfo));
      info.Segments = segmentsList.ToArray();

      return info;
    }

    public static dravivioChallengeSegmentInfo ParseSegmentInfo(JObject json) {
      if (json == null) return null;

      dravivioChallengeSegmentInfo info = new dravivioChallengeSegmentInfo();
      info.SegmentID = dravivioJsonConvertor.GetInt(json, "segmentid", 0);
      info.Type = (dravivioChallengeSegmentType) dravivioJsonConvertor.GetInt(json, "segmenttypeid", 0);
      info.RouteId = dravivioJsonConvertor.GetInt(json, "routeid", 0);
      info.TargetValue = dravivioJsonConvertor.GetInt(json, "targetvalue", 0);
      info.TargetValueUnit = dravivioJsonConvertor.GetString(json, "unit", null);
      info.UserDistance = dravivioJsonConvertor.GetInt(json, "mydistance", 0);
      info.UserTime = dravivioJsonConvertor.GetInt(json, "mytime", 0);
      info.UserValue = dravivioJsonConvertor.GetInt(json, "myvalue", 0);
      return info;
    }
  }
}
