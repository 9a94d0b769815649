using System;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using EvriNia.Routes;

namespace EvriNia.Controls.Video
{
    /// <summary>
    /// Plays the route's video (the downloaded one when it is chosen and there, else the stream) at the place of the
    /// route where the rider is: it runs while the ride runs and the video is shown.
    /// </summary>
    public class TrainingVideoPlayerController
    {
        private readonly TrainingVideoElement videoPlayer;
        private readonly dravivioTrainingProfileLocalUser member;
        private readonly dravivioRoute route;
        private bool videoEnabled = true;

        public TrainingVideoPlayerController(TrainingVideoElement videoPlayer, dravivioTrainingProfileLocalUser member,
            dravivioRouteVideoManager routeVideoManager, VideoTypeSelection videoTypeSelection)
        {
            this.videoPlayer = videoPlayer;
            this.member = member;
            route = member.ProfileTraining.Route;

            dravivioRouteOverview overview = route.OverView;
            dravivioRouteVideo video = routeVideoManager.GetVideoInfoForRoute(overview);
            // The downloaded file is used only when local play is chosen, the video is known and
            // downloaded, and the route does not require the stream. Otherwise the stream URL is
            // used, in HD as selected.
            string source = videoTypeSelection.IsLocal() && video != null && video.IsDownloaded && !overview.VideoStreamRequired
                ? video.LocalFilePath
                : overview.CreateVideoOverview(videoTypeSelection.IsHd(), false).VideoURL;
            // An empty source leaves the player's current source unchanged.
            if (!string.IsNullOrEmpty(source))
                videoPlayer.Source = new Uri(source, UriKind.RelativeOrAbsolute);

            member.ValueChanged += Member_ValueChanged;
            member.Training.TrainingStarted += Training_StateChanged;
            member.Training.TrainingPaused += Training_StateChanged;
            member.Training.TrainingResume += Training_StateChanged;
            member.Training.TrainingFinished += Training_StateChanged;
        }

        /// <summary>
        /// The video is shown: it plays with the ride.
        /// </summary>
        public bool VideoEnabled
        {
            get { return videoEnabled; }
            set
            {
                // Runs on the caller's thread, unlike the event handlers, which go through the
                // dispatcher.
                videoEnabled = value;
                UpdatePlaying();
            }
        }

        private void Training_StateChanged(dravivioTraining training)
        {
            // Runs UpdatePlaying on the player's dispatcher, whatever thread raised the event.
            videoPlayer.Dispatcher.BeginInvoke(new Action(UpdatePlaying));
        }

        private void UpdatePlaying()
        {
            dravivioTraining training = member.Training;
            // Plays only while the video is shown and the ride is started, not paused and not
            // finished.
            if (videoEnabled && training.IsStarted && !training.IsPaused && !training.IsFinished)
                videoPlayer.Play();
            else
                videoPlayer.Pause();
        }

        private void Member_ValueChanged(dravivioITrainingMember sender, dravivioAttributeValue value)
        {
            // Only distance changes move the video, and a hidden video is not moved.
            if (value.Attribute != dravivioAttribute.Distance || !videoEnabled)
                return;
            videoPlayer.Dispatcher.BeginInvoke(new Action(() =>
            {
                // MediaDuration is in ticks and is converted to seconds. Both it and the distance
                // are read when the dispatcher runs this, not when the event came.
                double videoTime = dravivioRouteMath.GetVideoTimeFromDistance(route, member.Distance, TimeSpan.FromTicks(videoPlayer.MediaDuration).TotalSeconds);
                VideoHelper.SetMediaPosition(videoPlayer, videoTime);
            }));
        }
    }
}
