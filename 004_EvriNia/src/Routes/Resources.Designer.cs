namespace EvriNia.Routes
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvriNia.Routes.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string btnAddToFavourites
        {
            get
            {
                return ResourceManager.GetString("btnAddToFavourites", resourceCulture);
            }
        }

        public static string btnCancel
        {
            get
            {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }

        public static string btnDownload
        {
            get
            {
                return ResourceManager.GetString("btnDownload", resourceCulture);
            }
        }

        public static string btnDownloadManager
        {
            get
            {
                return ResourceManager.GetString("btnDownloadManager", resourceCulture);
            }
        }

        public static string btnLocalVideo
        {
            get
            {
                return ResourceManager.GetString("btnLocalVideo", resourceCulture);
            }
        }

        public static string btnLocalVideoUpdate
        {
            get
            {
                return ResourceManager.GetString("btnLocalVideoUpdate", resourceCulture);
            }
        }

        public static string btnOnlineStream
        {
            get
            {
                return ResourceManager.GetString("btnOnlineStream", resourceCulture);
            }
        }

        public static string btnQuickStart
        {
            get
            {
                return ResourceManager.GetString("btnQuickStart", resourceCulture);
            }
        }

        public static string btnRemoveFromFavourites
        {
            get
            {
                return ResourceManager.GetString("btnRemoveFromFavourites", resourceCulture);
            }
        }

        public static string btnRouteInChallenge
        {
            get
            {
                return ResourceManager.GetString("btnRouteInChallenge", resourceCulture);
            }
        }

        public static string btnSearch
        {
            get
            {
                return ResourceManager.GetString("btnSearch", resourceCulture);
            }
        }

        public static string btnSearchInMap
        {
            get
            {
                return ResourceManager.GetString("btnSearchInMap", resourceCulture);
            }
        }

        public static string btnStartChallenge
        {
            get
            {
                return ResourceManager.GetString("btnStartChallenge", resourceCulture);
            }
        }

        public static string btnStartDownload
        {
            get
            {
                return ResourceManager.GetString("btnStartDownload", resourceCulture);
            }
        }

        public static string btnStartRace
        {
            get
            {
                return ResourceManager.GetString("btnStartRace", resourceCulture);
            }
        }

        public static string btnStartRide
        {
            get
            {
                return ResourceManager.GetString("btnStartRide", resourceCulture);
            }
        }

        public static string btnStartTraining
        {
            get
            {
                return ResourceManager.GetString("btnStartTraining", resourceCulture);
            }
        }

        public static string DialogVideoUpdateHdAvailable
        {
            get
            {
                return ResourceManager.GetString("DialogVideoUpdateHdAvailable", resourceCulture);
            }
        }

        public static string DialogVideoUpdateHdAvailableTitle
        {
            get
            {
                return ResourceManager.GetString("DialogVideoUpdateHdAvailableTitle", resourceCulture);
            }
        }

        public static string errRealLifeVideoFormat
        {
            get
            {
                return ResourceManager.GetString("errRealLifeVideoFormat", resourceCulture);
            }
        }

        public static string errRealPartner
        {
            get
            {
                return ResourceManager.GetString("errRealPartner", resourceCulture);
            }
        }

        public static string errRealPartnerOneMayShareScreen
        {
            get
            {
                return ResourceManager.GetString("errRealPartnerOneMayShareScreen", resourceCulture);
            }
        }

        public static string errRealPartnerSameScreen
        {
            get
            {
                return ResourceManager.GetString("errRealPartnerSameScreen", resourceCulture);
            }
        }

        public static string errRealPartnerSameUser
        {
            get
            {
                return ResourceManager.GetString("errRealPartnerSameUser", resourceCulture);
            }
        }

        public static string errRealPartnerSubscriptionPremiumRequired
        {
            get
            {
                return ResourceManager.GetString("errRealPartnerSubscriptionPremiumRequired", resourceCulture);
            }
        }

        public static string errRouteDownloadFailed
        {
            get
            {
                return ResourceManager.GetString("errRouteDownloadFailed", resourceCulture);
            }
        }

        public static string errRouteNoGpsNoVideo
        {
            get
            {
                return ResourceManager.GetString("errRouteNoGpsNoVideo", resourceCulture);
            }
        }

        public static string GoogleMapType_Map
        {
            get
            {
                return ResourceManager.GetString("GoogleMapType_Map", resourceCulture);
            }
        }

        public static string GoogleMapType_Satellite
        {
            get
            {
                return ResourceManager.GetString("GoogleMapType_Satellite", resourceCulture);
            }
        }

        public static string menuElevation
        {
            get
            {
                return ResourceManager.GetString("menuElevation", resourceCulture);
            }
        }

        public static string menuEnd
        {
            get
            {
                return ResourceManager.GetString("menuEnd", resourceCulture);
            }
        }

        public static string menuFile
        {
            get
            {
                return ResourceManager.GetString("menuFile", resourceCulture);
            }
        }

        public static string menuGraph
        {
            get
            {
                return ResourceManager.GetString("menuGraph", resourceCulture);
            }
        }

        public static string menuMap
        {
            get
            {
                return ResourceManager.GetString("menuMap", resourceCulture);
            }
        }

        public static string menuMiniGraph
        {
            get
            {
                return ResourceManager.GetString("menuMiniGraph", resourceCulture);
            }
        }

        public static string menuPause
        {
            get
            {
                return ResourceManager.GetString("menuPause", resourceCulture);
            }
        }

        public static string menuResults
        {
            get
            {
                return ResourceManager.GetString("menuResults", resourceCulture);
            }
        }

        public static string menuStats
        {
            get
            {
                return ResourceManager.GetString("menuStats", resourceCulture);
            }
        }

        public static string menuVideo
        {
            get
            {
                return ResourceManager.GetString("menuVideo", resourceCulture);
            }
        }

        public static string menuView
        {
            get
            {
                return ResourceManager.GetString("menuView", resourceCulture);
            }
        }

        public static string TacxLicenceDialogText
        {
            get
            {
                return ResourceManager.GetString("TacxLicenceDialogText", resourceCulture);
            }
        }

        public static string TacxLicenceDialogTitle
        {
            get
            {
                return ResourceManager.GetString("TacxLicenceDialogTitle", resourceCulture);
            }
        }

        public static string TacxLicenceErrKeyInvalid
        {
            get
            {
                return ResourceManager.GetString("TacxLicenceErrKeyInvalid", resourceCulture);
            }
        }

        public static string TacxLicenceErrKeyUsed
        {
            get
            {
                return ResourceManager.GetString("TacxLicenceErrKeyUsed", resourceCulture);
            }
        }

        public static string txtAllActivities
        {
            get
            {
                return ResourceManager.GetString("txtAllActivities", resourceCulture);
            }
        }

        public static string txtAllRoutes
        {
            get
            {
                return ResourceManager.GetString("txtAllRoutes", resourceCulture);
            }
        }

        public static string txtAscended
        {
            get
            {
                return ResourceManager.GetString("txtAscended", resourceCulture);
            }
        }

        public static string txtAscent
        {
            get
            {
                return ResourceManager.GetString("txtAscent", resourceCulture);
            }
        }

        public static string txtAuthor
        {
            get
            {
                return ResourceManager.GetString("txtAuthor", resourceCulture);
            }
        }

        public static string txtAuthorName
        {
            get
            {
                return ResourceManager.GetString("txtAuthorName", resourceCulture);
            }
        }

        public static string txtAverageGrade
        {
            get
            {
                return ResourceManager.GetString("txtAverageGrade", resourceCulture);
            }
        }

        public static string txtAvg
        {
            get
            {
                return ResourceManager.GetString("txtAvg", resourceCulture);
            }
        }

        public static string txtAVGGrade
        {
            get
            {
                return ResourceManager.GetString("txtAVGGrade", resourceCulture);
            }
        }

        public static string txtCadence
        {
            get
            {
                return ResourceManager.GetString("txtCadence", resourceCulture);
            }
        }

        public static string txtCertifiedRoute
        {
            get
            {
                return ResourceManager.GetString("txtCertifiedRoute", resourceCulture);
            }
        }

        public static string txtCheckpoint
        {
            get
            {
                return ResourceManager.GetString("txtCheckpoint", resourceCulture);
            }
        }

        public static string txtCloseRace
        {
            get
            {
                return ResourceManager.GetString("txtCloseRace", resourceCulture);
            }
        }

        public static string txtContainVideo
        {
            get
            {
                return ResourceManager.GetString("txtContainVideo", resourceCulture);
            }
        }

        public static string txtContinue
        {
            get
            {
                return ResourceManager.GetString("txtContinue", resourceCulture);
            }
        }

        public static string txtCoolDown
        {
            get
            {
                return ResourceManager.GetString("txtCoolDown", resourceCulture);
            }
        }

        public static string txtCountry
        {
            get
            {
                return ResourceManager.GetString("txtCountry", resourceCulture);
            }
        }

        public static string txtDate
        {
            get
            {
                return ResourceManager.GetString("txtDate", resourceCulture);
            }
        }

        public static string txtDetails
        {
            get
            {
                return ResourceManager.GetString("txtDetails", resourceCulture);
            }
        }

        public static string txtDistance
        {
            get
            {
                return ResourceManager.GetString("txtDistance", resourceCulture);
            }
        }

        public static string txtDistanceUpper
        {
            get
            {
                return ResourceManager.GetString("txtDistanceUpper", resourceCulture);
            }
        }

        public static string txtDownloaded
        {
            get
            {
                return ResourceManager.GetString("txtDownloaded", resourceCulture);
            }
        }

        public static string txtDownloadUserProfile
        {
            get
            {
                return ResourceManager.GetString("txtDownloadUserProfile", resourceCulture);
            }
        }

        public static string txtDuration
        {
            get
            {
                return ResourceManager.GetString("txtDuration", resourceCulture);
            }
        }

        public static string txtEndRace
        {
            get
            {
                return ResourceManager.GetString("txtEndRace", resourceCulture);
            }
        }

        public static string txtEndTraining
        {
            get
            {
                return ResourceManager.GetString("txtEndTraining", resourceCulture);
            }
        }

        public static string txtFinish
        {
            get
            {
                return ResourceManager.GetString("txtFinish", resourceCulture);
            }
        }

        public static string txtFreerides
        {
            get
            {
                return ResourceManager.GetString("txtFreerides", resourceCulture);
            }
        }

        public static string txtGoGo
        {
            get
            {
                return ResourceManager.GetString("txtGoGo", resourceCulture);
            }
        }

        public static string txtGraph
        {
            get
            {
                return ResourceManager.GetString("txtGraph", resourceCulture);
            }
        }

        public static string txtHeartRate
        {
            get
            {
                return ResourceManager.GetString("txtHeartRate", resourceCulture);
            }
        }

        public static string txtIf
        {
            get
            {
                return ResourceManager.GetString("txtIf", resourceCulture);
            }
        }

        public static string txtListOfRecordsOnRoute
        {
            get
            {
                return ResourceManager.GetString("txtListOfRecordsOnRoute", resourceCulture);
            }
        }

        public static string txtLocation
        {
            get
            {
                return ResourceManager.GetString("txtLocation", resourceCulture);
            }
        }

        public static string txtMap
        {
            get
            {
                return ResourceManager.GetString("txtMap", resourceCulture);
            }
        }

        public static string txtMax
        {
            get
            {
                return ResourceManager.GetString("txtMax", resourceCulture);
            }
        }

        public static string txtMAXGrade
        {
            get
            {
                return ResourceManager.GetString("txtMAXGrade", resourceCulture);
            }
        }

        public static string txtMaxGradeUpper
        {
            get
            {
                return ResourceManager.GetString("txtMaxGradeUpper", resourceCulture);
            }
        }

        public static string txtMultiRideVideoWarning
        {
            get
            {
                return ResourceManager.GetString("txtMultiRideVideoWarning", resourceCulture);
            }
        }

        public static string txtMyRecord
        {
            get
            {
                return ResourceManager.GetString("txtMyRecord", resourceCulture);
            }
        }

        public static string txtName
        {
            get
            {
                return ResourceManager.GetString("txtName", resourceCulture);
            }
        }

        public static string txtNoCategories
        {
            get
            {
                return ResourceManager.GetString("txtNoCategories", resourceCulture);
            }
        }

        public static string txtNoCountry
        {
            get
            {
                return ResourceManager.GetString("txtNoCountry", resourceCulture);
            }
        }

        public static string txtNoCreatedRoutes
        {
            get
            {
                return ResourceManager.GetString("txtNoCreatedRoutes", resourceCulture);
            }
        }

        public static string txtNoFavouriteRoutes
        {
            get
            {
                return ResourceManager.GetString("txtNoFavouriteRoutes", resourceCulture);
            }
        }

        public static string txtNoRoutes
        {
            get
            {
                return ResourceManager.GetString("txtNoRoutes", resourceCulture);
            }
        }

        public static string txtOrStartPedaling
        {
            get
            {
                return ResourceManager.GetString("txtOrStartPedaling", resourceCulture);
            }
        }

        public static string txtPartnerGoalAddPartner
        {
            get
            {
                return ResourceManager.GetString("txtPartnerGoalAddPartner", resourceCulture);
            }
        }

        public static string txtPartnersGoals
        {
            get
            {
                return ResourceManager.GetString("txtPartnersGoals", resourceCulture);
            }
        }

        public static string txtPlace
        {
            get
            {
                return ResourceManager.GetString("txtPlace", resourceCulture);
            }
        }

        public static string txtPower
        {
            get
            {
                return ResourceManager.GetString("txtPower", resourceCulture);
            }
        }

        public static string txtPremiumInfo
        {
            get
            {
                return ResourceManager.GetString("txtPremiumInfo", resourceCulture);
            }
        }

        public static string txtPretraining
        {
            get
            {
                return ResourceManager.GetString("txtPretraining", resourceCulture);
            }
        }

        public static string txtProfileTrainingWindowTitle
        {
            get
            {
                return ResourceManager.GetString("txtProfileTrainingWindowTitle", resourceCulture);
            }
        }

        public static string txtRaceFinished
        {
            get
            {
                return ResourceManager.GetString("txtRaceFinished", resourceCulture);
            }
        }

        public static string txtRating
        {
            get
            {
                return ResourceManager.GetString("txtRating", resourceCulture);
            }
        }

        public static string txtRatingUpper
        {
            get
            {
                return ResourceManager.GetString("txtRatingUpper", resourceCulture);
            }
        }

        public static string txtRealityLevel
        {
            get
            {
                return ResourceManager.GetString("txtRealityLevel", resourceCulture);
            }
        }

        public static string txtRealLifeVideo
        {
            get
            {
                return ResourceManager.GetString("txtRealLifeVideo", resourceCulture);
            }
        }

        public static string txtRealLifeVideoFileDialogTitle
        {
            get
            {
                return ResourceManager.GetString("txtRealLifeVideoFileDialogTitle", resourceCulture);
            }
        }

        public static string txtRealLifeVideoOther
        {
            get
            {
                return ResourceManager.GetString("txtRealLifeVideoOther", resourceCulture);
            }
        }

        public static string txtRealLifeVideoRightBarInfoContent
        {
            get
            {
                return ResourceManager.GetString("txtRealLifeVideoRightBarInfoContent", resourceCulture);
            }
        }

        public static string txtRealPartner
        {
            get
            {
                return ResourceManager.GetString("txtRealPartner", resourceCulture);
            }
        }

        public static string txtRealPartnerNoSensors
        {
            get
            {
                return ResourceManager.GetString("txtRealPartnerNoSensors", resourceCulture);
            }
        }

        public static string txtRideTime
        {
            get
            {
                return ResourceManager.GetString("txtRideTime", resourceCulture);
            }
        }

        public static string txtRouteDetail
        {
            get
            {
                return ResourceManager.GetString("txtRouteDetail", resourceCulture);
            }
        }

        public static string txtRouteInChallenge
        {
            get
            {
                return ResourceManager.GetString("txtRouteInChallenge", resourceCulture);
            }
        }

        public static string txtRouteInChallengeClickButton
        {
            get
            {
                return ResourceManager.GetString("txtRouteInChallengeClickButton", resourceCulture);
            }
        }

        public static string txtRouteInfo
        {
            get
            {
                return ResourceManager.GetString("txtRouteInfo", resourceCulture);
            }
        }

        public static string txtRouteInfoContent
        {
            get
            {
                return ResourceManager.GetString("txtRouteInfoContent", resourceCulture);
            }
        }

        public static string txtRouteInMyChallengeTraining
        {
            get
            {
                return ResourceManager.GetString("txtRouteInMyChallengeTraining", resourceCulture);
            }
        }

        public static string txtRouteInMyChallengeTrainingTitle
        {
            get
            {
                return ResourceManager.GetString("txtRouteInMyChallengeTrainingTitle", resourceCulture);
            }
        }

        public static string txtRouteName
        {
            get
            {
                return ResourceManager.GetString("txtRouteName", resourceCulture);
            }
        }

        public static string txtRouteRecord
        {
            get
            {
                return ResourceManager.GetString("txtRouteRecord", resourceCulture);
            }
        }

        public static string txtRouteResults
        {
            get
            {
                return ResourceManager.GetString("txtRouteResults", resourceCulture);
            }
        }

        public static string txtRoutes
        {
            get
            {
                return ResourceManager.GetString("txtRoutes", resourceCulture);
            }
        }

        public static string txtRouteSearchNameLengthError
        {
            get
            {
                return ResourceManager.GetString("txtRouteSearchNameLengthError", resourceCulture);
            }
        }

        public static string txtRoutesFoundFmt
        {
            get
            {
                return ResourceManager.GetString("txtRoutesFoundFmt", resourceCulture);
            }
        }

        public static string txtRoutesFoundWithLimitFmt
        {
            get
            {
                return ResourceManager.GetString("txtRoutesFoundWithLimitFmt", resourceCulture);
            }
        }

        public static string txtRouteStream
        {
            get
            {
                return ResourceManager.GetString("txtRouteStream", resourceCulture);
            }
        }

        public static string txtRouteSyncFailedFmt
        {
            get
            {
                return ResourceManager.GetString("txtRouteSyncFailedFmt", resourceCulture);
            }
        }

        public static string txtRouteVideo
        {
            get
            {
                return ResourceManager.GetString("txtRouteVideo", resourceCulture);
            }
        }

        public static string txtSearch
        {
            get
            {
                return ResourceManager.GetString("txtSearch", resourceCulture);
            }
        }

        public static string txtSearchingCanceled
        {
            get
            {
                return ResourceManager.GetString("txtSearchingCanceled", resourceCulture);
            }
        }

        public static string txtSettings_AutoLoop
        {
            get
            {
                return ResourceManager.GetString("txtSettings_AutoLoop", resourceCulture);
            }
        }

        public static string txtSettings_AutoPause
        {
            get
            {
                return ResourceManager.GetString("txtSettings_AutoPause", resourceCulture);
            }
        }

        public static string txtSettings_CoolDown
        {
            get
            {
                return ResourceManager.GetString("txtSettings_CoolDown", resourceCulture);
            }
        }

        public static string txtSettings_MapType
        {
            get
            {
                return ResourceManager.GetString("txtSettings_MapType", resourceCulture);
            }
        }

        public static string txtSettings_MapZoom
        {
            get
            {
                return ResourceManager.GetString("txtSettings_MapZoom", resourceCulture);
            }
        }

        public static string txtSettings_PartnerPowerDisplay
        {
            get
            {
                return ResourceManager.GetString("txtSettings_PartnerPowerDisplay", resourceCulture);
            }
        }

        public static string txtSettings_ShowCurrentValuesPanel
        {
            get
            {
                return ResourceManager.GetString("txtSettings_ShowCurrentValuesPanel", resourceCulture);
            }
        }

        public static string txtSettings_ShowDetailAltitudeChart
        {
            get
            {
                return ResourceManager.GetString("txtSettings_ShowDetailAltitudeChart", resourceCulture);
            }
        }

        public static string txtSettings_ShowGraph
        {
            get
            {
                return ResourceManager.GetString("txtSettings_ShowGraph", resourceCulture);
            }
        }

        public static string txtSettings_ShowSecondaryView
        {
            get
            {
                return ResourceManager.GetString("txtSettings_ShowSecondaryView", resourceCulture);
            }
        }

        public static string txtSettings_WarmUp
        {
            get
            {
                return ResourceManager.GetString("txtSettings_WarmUp", resourceCulture);
            }
        }

        public static string txtSortByAuthor
        {
            get
            {
                return ResourceManager.GetString("txtSortByAuthor", resourceCulture);
            }
        }

        public static string txtSortByDistance
        {
            get
            {
                return ResourceManager.GetString("txtSortByDistance", resourceCulture);
            }
        }

        public static string txtSortByName
        {
            get
            {
                return ResourceManager.GetString("txtSortByName", resourceCulture);
            }
        }

        public static string txtSortByRating
        {
            get
            {
                return ResourceManager.GetString("txtSortByRating", resourceCulture);
            }
        }

        public static string txtSortedBy
        {
            get
            {
                return ResourceManager.GetString("txtSortedBy", resourceCulture);
            }
        }

        public static string txtSpeed
        {
            get
            {
                return ResourceManager.GetString("txtSpeed", resourceCulture);
            }
        }

        public static string txtSplitPlace
        {
            get
            {
                return ResourceManager.GetString("txtSplitPlace", resourceCulture);
            }
        }

        public static string txtSplitProgress
        {
            get
            {
                return ResourceManager.GetString("txtSplitProgress", resourceCulture);
            }
        }

        public static string txtStart
        {
            get
            {
                return ResourceManager.GetString("txtStart", resourceCulture);
            }
        }

        public static string txtStartAgain
        {
            get
            {
                return ResourceManager.GetString("txtStartAgain", resourceCulture);
            }
        }

        public static string txtStartAndMore
        {
            get
            {
                return ResourceManager.GetString("txtStartAndMore", resourceCulture);
            }
        }

        public static string txtStartPedalingCoolDown
        {
            get
            {
                return ResourceManager.GetString("txtStartPedalingCoolDown", resourceCulture);
            }
        }

        public static string txtStartPedalingWarmUp
        {
            get
            {
                return ResourceManager.GetString("txtStartPedalingWarmUp", resourceCulture);
            }
        }

        public static string txtStartRace
        {
            get
            {
                return ResourceManager.GetString("txtStartRace", resourceCulture);
            }
        }

        public static string txtStartTraining
        {
            get
            {
                return ResourceManager.GetString("txtStartTraining", resourceCulture);
            }
        }

        public static string txtStopPedalingCoolDown
        {
            get
            {
                return ResourceManager.GetString("txtStopPedalingCoolDown", resourceCulture);
            }
        }

        public static string txtStopPedalingWarmpUp
        {
            get
            {
                return ResourceManager.GetString("txtStopPedalingWarmpUp", resourceCulture);
            }
        }

        public static string txtTable
        {
            get
            {
                return ResourceManager.GetString("txtTable", resourceCulture);
            }
        }

        public static string txtTop10Bikers
        {
            get
            {
                return ResourceManager.GetString("txtTop10Bikers", resourceCulture);
            }
        }

        public static string txtTop3Bikers
        {
            get
            {
                return ResourceManager.GetString("txtTop3Bikers", resourceCulture);
            }
        }

        public static string txtToStart
        {
            get
            {
                return ResourceManager.GetString("txtToStart", resourceCulture);
            }
        }

        public static string txtTrainerSensors
        {
            get
            {
                return ResourceManager.GetString("txtTrainerSensors", resourceCulture);
            }
        }

        public static string txtTrainingFinished
        {
            get
            {
                return ResourceManager.GetString("txtTrainingFinished", resourceCulture);
            }
        }

        public static string txtTrainingPaused
        {
            get
            {
                return ResourceManager.GetString("txtTrainingPaused", resourceCulture);
            }
        }

        public static string txtTss
        {
            get
            {
                return ResourceManager.GetString("txtTss", resourceCulture);
            }
        }

        public static string txtTypeOfActivity
        {
            get
            {
                return ResourceManager.GetString("txtTypeOfActivity", resourceCulture);
            }
        }

        public static string txtUseVideoHD
        {
            get
            {
                return ResourceManager.GetString("txtUseVideoHD", resourceCulture);
            }
        }

        public static string txtVideoAvailable
        {
            get
            {
                return ResourceManager.GetString("txtVideoAvailable", resourceCulture);
            }
        }

        public static string txtVideoNotAvailable
        {
            get
            {
                return ResourceManager.GetString("txtVideoNotAvailable", resourceCulture);
            }
        }

        public static string txtVirtualPartner
        {
            get
            {
                return ResourceManager.GetString("txtVirtualPartner", resourceCulture);
            }
        }

        public static string txtVirtualPartnerInfo
        {
            get
            {
                return ResourceManager.GetString("txtVirtualPartnerInfo", resourceCulture);
            }
        }

        public static string txtVirtualPartnerListPlaceholder
        {
            get
            {
                return ResourceManager.GetString("txtVirtualPartnerListPlaceholder", resourceCulture);
            }
        }

        public static string txtVirtualPartnerLoss
        {
            get
            {
                return ResourceManager.GetString("txtVirtualPartnerLoss", resourceCulture);
            }
        }

        public static string txtVirtualPartnerUpper
        {
            get
            {
                return ResourceManager.GetString("txtVirtualPartnerUpper", resourceCulture);
            }
        }

        public static string txtWarmUp
        {
            get
            {
                return ResourceManager.GetString("txtWarmUp", resourceCulture);
            }
        }

        public static string txtWorkouts
        {
            get
            {
                return ResourceManager.GetString("txtWorkouts", resourceCulture);
            }
        }

        public static string txtYouNeedInternet
        {
            get
            {
                return ResourceManager.GetString("txtYouNeedInternet", resourceCulture);
            }
        }

        public static string txtYourPosition
        {
            get
            {
                return ResourceManager.GetString("txtYourPosition", resourceCulture);
            }
        }

        public static string VideoDownloadFailed
        {
            get
            {
                return ResourceManager.GetString("VideoDownloadFailed", resourceCulture);
            }
        }
    }
}
