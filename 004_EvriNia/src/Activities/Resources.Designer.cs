namespace EvriNia.Activities {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvriNia.Activities.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string btnDeleteActivity {
            get {
                return ResourceManager.GetString("btnDeleteActivity", resourceCulture);
            }
        }
        
        internal static string btnFTPSet {
            get {
                return ResourceManager.GetString("btnFTPSet", resourceCulture);
            }
        }
        
        internal static string btnRideAgain {
            get {
                return ResourceManager.GetString("btnRideAgain", resourceCulture);
            }
        }
        
        internal static string btnTrainingDiary {
            get {
                return ResourceManager.GetString("btnTrainingDiary", resourceCulture);
            }
        }
        
        internal static string btnUploadAgain {
            get {
                return ResourceManager.GetString("btnUploadAgain", resourceCulture);
            }
        }
        
        internal static string errActivityDelete {
            get {
                return ResourceManager.GetString("errActivityDelete", resourceCulture);
            }
        }
        
        internal static string errActivityDownload {
            get {
                return ResourceManager.GetString("errActivityDownload", resourceCulture);
            }
        }
        
        internal static string txt10pWpkg {
            get {
                return ResourceManager.GetString("txt10pWpkg", resourceCulture);
            }
        }
        
        internal static string txt1minPP {
            get {
                return ResourceManager.GetString("txt1minPP", resourceCulture);
            }
        }
        
        internal static string txt20minPP {
            get {
                return ResourceManager.GetString("txt20minPP", resourceCulture);
            }
        }
        
        internal static string txt30minPP {
            get {
                return ResourceManager.GetString("txt30minPP", resourceCulture);
            }
        }
        
        internal static string txt30secPP {
            get {
                return ResourceManager.GetString("txt30secPP", resourceCulture);
            }
        }
        
        internal static string txt4to6Wpkg {
            get {
                return ResourceManager.GetString("txt4to6Wpkg", resourceCulture);
            }
        }
        
        internal static string txt5minPP {
            get {
                return ResourceManager.GetString("txt5minPP", resourceCulture);
            }
        }
        
        internal static string txt5secPP {
            get {
                return ResourceManager.GetString("txt5secPP", resourceCulture);
            }
        }
        
        internal static string txt60minPP {
            get {
                return ResourceManager.GetString("txt60minPP", resourceCulture);
            }
        }
        
        internal static string txt6to8Wpkg {
            get {
                return ResourceManager.GetString("txt6to8Wpkg", resourceCulture);
            }
        }
        
        internal static string txt8to10Wpkg {
            get {
                return ResourceManager.GetString("txt8to10Wpkg", resourceCulture);
            }
        }
        
        internal static string txtActivities {
            get {
                return ResourceManager.GetString("txtActivities", resourceCulture);
            }
        }
        
        internal static string txtAllActivities {
            get {
                return ResourceManager.GetString("txtAllActivities", resourceCulture);
            }
        }
        
        internal static string txtAverageCadence {
            get {
                return ResourceManager.GetString("txtAverageCadence", resourceCulture);
            }
        }
        
        internal static string txtAverageHeartRate {
            get {
                return ResourceManager.GetString("txtAverageHeartRate", resourceCulture);
            }
        }
        
        internal static string txtAveragePower {
            get {
                return ResourceManager.GetString("txtAveragePower", resourceCulture);
            }
        }
        
        internal static string txtAverageSpeed {
            get {
                return ResourceManager.GetString("txtAverageSpeed", resourceCulture);
            }
        }
        
        internal static string txtAverageWpkg {
            get {
                return ResourceManager.GetString("txtAverageWpkg", resourceCulture);
            }
        }
        
        internal static string txtCadence {
            get {
                return ResourceManager.GetString("txtCadence", resourceCulture);
            }
        }
        
        internal static string txtCannotRemoveActivity {
            get {
                return ResourceManager.GetString("txtCannotRemoveActivity", resourceCulture);
            }
        }
        
        internal static string txtCommentAdded {
            get {
                return ResourceManager.GetString("txtCommentAdded", resourceCulture);
            }
        }
        
        internal static string txtCommentError {
            get {
                return ResourceManager.GetString("txtCommentError", resourceCulture);
            }
        }
        
        internal static string txtDate {
            get {
                return ResourceManager.GetString("txtDate", resourceCulture);
            }
        }
        
        internal static string txtDistance {
            get {
                return ResourceManager.GetString("txtDistance", resourceCulture);
            }
        }
        
        internal static string txtDistanceUpper {
            get {
                return ResourceManager.GetString("txtDistanceUpper", resourceCulture);
            }
        }
        
        internal static string txtDuration {
            get {
                return ResourceManager.GetString("txtDuration", resourceCulture);
            }
        }
        
        internal static string txtDurationUpper {
            get {
                return ResourceManager.GetString("txtDurationUpper", resourceCulture);
            }
        }
        
        internal static string txtEnablePremiumContent {
            get {
                return ResourceManager.GetString("txtEnablePremiumContent", resourceCulture);
            }
        }
        
        internal static string txtFreerides {
            get {
                return ResourceManager.GetString("txtFreerides", resourceCulture);
            }
        }
        
        internal static string txtFTPChangeNotNecessary {
            get {
                return ResourceManager.GetString("txtFTPChangeNotNecessary", resourceCulture);
            }
        }
        
        internal static string txtFTPTest {
            get {
                return ResourceManager.GetString("txtFTPTest", resourceCulture);
            }
        }
        
        internal static string txtFTPTestFinished {
            get {
                return ResourceManager.GetString("txtFTPTestFinished", resourceCulture);
            }
        }
        
        internal static string txtFTPTestNotFinished {
            get {
                return ResourceManager.GetString("txtFTPTestNotFinished", resourceCulture);
            }
        }
        
        internal static string txtFTPTestResults {
            get {
                return ResourceManager.GetString("txtFTPTestResults", resourceCulture);
            }
        }
        
        internal static string txtFTPYourMeasured {
            get {
                return ResourceManager.GetString("txtFTPYourMeasured", resourceCulture);
            }
        }
        
        internal static string txtGeneralStats {
            get {
                return ResourceManager.GetString("txtGeneralStats", resourceCulture);
            }
        }
        
        internal static string txtGraph {
            get {
                return ResourceManager.GetString("txtGraph", resourceCulture);
            }
        }
        
        internal static string txtHeartRate {
            get {
                return ResourceManager.GetString("txtHeartRate", resourceCulture);
            }
        }
        
        internal static string txtHeartRateZones {
            get {
                return ResourceManager.GetString("txtHeartRateZones", resourceCulture);
            }
        }
        
        internal static string txtIF {
            get {
                return ResourceManager.GetString("txtIF", resourceCulture);
            }
        }
        
        internal static string txtkjphr {
            get {
                return ResourceManager.GetString("txtkjphr", resourceCulture);
            }
        }
        
        internal static string txtLaps {
            get {
                return ResourceManager.GetString("txtLaps", resourceCulture);
            }
        }
        
        internal static string txtMaximumPower {
            get {
                return ResourceManager.GetString("txtMaximumPower", resourceCulture);
            }
        }
        
        internal static string txtMaximumWpkg {
            get {
                return ResourceManager.GetString("txtMaximumWpkg", resourceCulture);
            }
        }
        
        internal static string txtNoActivities {
            get {
                return ResourceManager.GetString("txtNoActivities", resourceCulture);
            }
        }
        
        internal static string txtNormalizedPower {
            get {
                return ResourceManager.GetString("txtNormalizedPower", resourceCulture);
            }
        }
        
        internal static string txtNotSynchronized {
            get {
                return ResourceManager.GetString("txtNotSynchronized", resourceCulture);
            }
        }
        
        internal static string txtOnlineRaceResults {
            get {
                return ResourceManager.GetString("txtOnlineRaceResults", resourceCulture);
            }
        }
        
        internal static string txtPeakPower {
            get {
                return ResourceManager.GetString("txtPeakPower", resourceCulture);
            }
        }
        
        internal static string txtPeakPowerInfo {
            get {
                return ResourceManager.GetString("txtPeakPowerInfo", resourceCulture);
            }
        }
        
        internal static string txtPeaks {
            get {
                return ResourceManager.GetString("txtPeaks", resourceCulture);
            }
        }
        
        internal static string txtPeakSurges {
            get {
                return ResourceManager.GetString("txtPeakSurges", resourceCulture);
            }
        }
        
        internal static string txtPedalBalance {
            get {
                return ResourceManager.GetString("txtPedalBalance", resourceCulture);
            }
        }
        
        internal static string txtPower {
            get {
                return ResourceManager.GetString("txtPower", resourceCulture);
            }
        }
        
        internal static string txtPowerInfo {
            get {
                return ResourceManager.GetString("txtPowerInfo", resourceCulture);
            }
        }
        
        internal static string txtPowerWork {
            get {
                return ResourceManager.GetString("txtPowerWork", resourceCulture);
            }
        }
        
        internal static string txtPowerZones {
            get {
                return ResourceManager.GetString("txtPowerZones", resourceCulture);
            }
        }
        
        internal static string txtRateRoute {
            get {
                return ResourceManager.GetString("txtRateRoute", resourceCulture);
            }
        }
        
        internal static string txtRateRoutePlaceholder {
            get {
                return ResourceManager.GetString("txtRateRoutePlaceholder", resourceCulture);
            }
        }
        
        internal static string txtRating {
            get {
                return ResourceManager.GetString("txtRating", resourceCulture);
            }
        }
        
        internal static string txtRemoveActivity {
            get {
                return ResourceManager.GetString("txtRemoveActivity", resourceCulture);
            }
        }
        
        internal static string txtRemoveActivityConfirmation {
            get {
                return ResourceManager.GetString("txtRemoveActivityConfirmation", resourceCulture);
            }
        }
        
        internal static string txtRemoveActivityInfo {
            get {
                return ResourceManager.GetString("txtRemoveActivityInfo", resourceCulture);
            }
        }
        
        internal static string txtRoute {
            get {
                return ResourceManager.GetString("txtRoute", resourceCulture);
            }
        }
        
        internal static string txtRoutes {
            get {
                return ResourceManager.GetString("txtRoutes", resourceCulture);
            }
        }
        
        internal static string txtSortedBy {
            get {
                return ResourceManager.GetString("txtSortedBy", resourceCulture);
            }
        }
        
        internal static string txtSpeed {
            get {
                return ResourceManager.GetString("txtSpeed", resourceCulture);
            }
        }
        
        internal static string txtSummary {
            get {
                return ResourceManager.GetString("txtSummary", resourceCulture);
            }
        }
        
        internal static string txtSurges {
            get {
                return ResourceManager.GetString("txtSurges", resourceCulture);
            }
        }
        
        internal static string txtSurgesInfo {
            get {
                return ResourceManager.GetString("txtSurgesInfo", resourceCulture);
            }
        }
        
        internal static string txtSynchronizationStatus {
            get {
                return ResourceManager.GetString("txtSynchronizationStatus", resourceCulture);
            }
        }
        
        internal static string txtSynchronized {
            get {
                return ResourceManager.GetString("txtSynchronized", resourceCulture);
            }
        }
        
        internal static string txtTime {
            get {
                return ResourceManager.GetString("txtTime", resourceCulture);
            }
        }
        
        internal static string txtTSS {
            get {
                return ResourceManager.GetString("txtTSS", resourceCulture);
            }
        }
        
        internal static string txtTypeOfActivity {
            get {
                return ResourceManager.GetString("txtTypeOfActivity", resourceCulture);
            }
        }
        
        internal static string txtTypeOfActivityUpper {
            get {
                return ResourceManager.GetString("txtTypeOfActivityUpper", resourceCulture);
            }
        }
        
        internal static string txtUploading {
            get {
                return ResourceManager.GetString("txtUploading", resourceCulture);
            }
        }
        
        internal static string txtWork {
            get {
                return ResourceManager.GetString("txtWork", resourceCulture);
            }
        }
        
        internal static string txtWorkAndTrainingMetrics {
            get {
                return ResourceManager.GetString("txtWorkAndTrainingMetrics", resourceCulture);
            }
        }
        
        internal static string txtWorkAndTrainingMetricsInfo {
            get {
                return ResourceManager.GetString("txtWorkAndTrainingMetricsInfo", resourceCulture);
            }
        }
        
        internal static string txtWorkout {
            get {
                return ResourceManager.GetString("txtWorkout", resourceCulture);
            }
        }
        
        internal static string txtWorkouts {
            get {
                return ResourceManager.GetString("txtWorkouts", resourceCulture);
            }
        }
        
        internal static string txtWorkoutSummary {
            get {
                return ResourceManager.GetString("txtWorkoutSummary", resourceCulture);
            }
        }
        
        internal static string txtWorkoutSummaryInfo {
            get {
                return ResourceManager.GetString("txtWorkoutSummaryInfo", resourceCulture);
            }
        }
        
        internal static string txtWorkUpper {
            get {
                return ResourceManager.GetString("txtWorkUpper", resourceCulture);
            }
        }
        
        internal static string txtZeroWatts {
            get {
                return ResourceManager.GetString("txtZeroWatts", resourceCulture);
            }
        }
        
        internal static string txtZonesLaps {
            get {
                return ResourceManager.GetString("txtZonesLaps", resourceCulture);
            }
        }
    }
}
