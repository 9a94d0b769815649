using System;
using System.Diagnostics;
using EvriNia.Properties;

namespace EvriNia.Helper
{
    /// <summary>
    /// Opens addresses in the default browser (or mail program); the addresses of the user's pages on the
    /// Sydenor web (the ini's VTMyWeb).
    /// </summary>
    public static class OpenUriHelper
    {
        public static void Open(string uri)
        {
            StartProcessHelper.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
        }

        public static void OpenVTWeb(Uri relativeUri = null)
        {
            Open(relativeUri == null ? SydenorIni.VTWeb.ToString() : new Uri(SydenorIni.VTWeb, relativeUri).ToString());
        }

        public static void OpenVTMyWeb(Uri relativeUri)
        {
            Open(SydenorIni.VTMyWeb.ToString().TrimEnd('/') + "/" + relativeUri.OriginalString.TrimStart('/'));
        }

        public static string GenerateUrlForWorkoutDetail(string userName, int workoutId)
        {
            return MyWebUrl(userName, "workouts", workoutId.ToString());
        }

        public static string GenerateUrlForRouteDetail(string userName, int routeId)
        {
            return MyWebUrl(userName, "routes", routeId.ToString());
        }

        public static string GenerateUrlForActivityDetail(string userName, int activityId)
        {
            return MyWebUrl(userName, "activities", activityId.ToString());
        }

        public static string GenerateUrlForOnlineRaceDetail(string userName, int raceId)
        {
            return MyWebUrl(userName, "races", raceId.ToString());
        }

        public static string GenerateUrlForCreateOnlineRace(string userName)
        {
            return MyWebUrl(userName, "races", "create");
        }

        public static string GenerateUrlForChallengeDetail(string userName, int challengeId)
        {
            return MyWebUrl(userName, "challenges", challengeId.ToString());
        }

        public static string GenerateUrlForCareerDetail(string userName)
        {
            return MyWebUrl(userName, "career");
        }

        public static string GenerateUrlForFriendsManagement(string userName)
        {
            return MyWebUrl(userName, "friends");
        }

        public static string GenerateUrlForBuyOrExtendLicence(string userName)
        {
            return MyWebUrl(userName, "subscription");
        }

        public static string GenerateUrlForCloudSettings(string userName)
        {
            return MyWebUrl(userName, "cloud");
        }

        private static string MyWebUrl(params string[] path)
        {
            return SydenorIni.VTMyWeb.ToString().TrimEnd('/') + "/" + string.Join("/", Array.ConvertAll(path, Uri.EscapeDataString));
        }
    }
}
