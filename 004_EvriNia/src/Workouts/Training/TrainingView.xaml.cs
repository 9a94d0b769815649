/*
 * Code-behind for the training view that binds the TrainingViewModel, hands it the video player,
 * and keeps the seek slider and the playback position in step in both directions. Two flags keep
 * each update from echoing back: sliderMediaChange marks slider moves made by code, and sliderDrag
 * marks seeks made by code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WPFMediaKit.DirectShow.Controls;

using EvriNia.Training;
using EvriNia.Controls;
using EvriNia.Controls.Video;


namespace EvriNia.Workouts.Training
{
    /// <summary>
    /// Interaction logic for TrainingView.xaml
    /// </summary>
    public partial class TrainingView : TrainingBase
    {
        private bool sliderDrag;
        private bool sliderMediaChange;

        public TrainingView(TrainingViewModel model)
        {
            VTBind.BindModel(this, model);
            InitializeComponent();
            Player.MediaUriPlayer.MediaPositionChanged += MediaUriPlayer_MediaPositionChanged;
            // After these hooks the player is given to the view model, whose VideoPlayer setter
            // applies the mute state and subscribes to MediaOpened.
            videoPlayerSlider.ValueChanged += VideoPlayerSlider_ValueChanged;
            (DataContext as TrainingViewModel).VideoPlayer = Player;
        }

        private void VideoPlayerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sliderMediaChange)
                return;
            // Queued on the dispatcher, so the seek runs after the current event has finished.
            this.Dispatcher.BeginInvoke(new Action(ChangeMediaPosition));
        }

        private void MediaUriPlayer_MediaPositionChanged(object sender, EventArgs e)
        {
            if (sliderDrag)
                return;

            Dispatcher.BeginInvoke(new Action(ChangeSliderValue));
        }

        private void ChangeSliderValue()
        {
            if (sliderDrag)
                return;
            if (Player.MediaDuration <= 0)
                return;
            sliderMediaChange = true;
            var ratio = (double)Player.MediaPosition / Player.MediaDuration;
            // Example: position 150 of duration 600 with Maximum 100 gives a value of 25. The flag
            // set around this line stops ValueChanged from seeking back.
            videoPlayerSlider.Value = videoPlayerSlider.Maximum * ratio;
            sliderMediaChange = false;
        }

        private void ChangeMediaPosition()
        {
            if (sliderMediaChange)
                return;
            sliderDrag = true;

            var ratio = videoPlayerSlider.Value / videoPlayerSlider.Maximum;
            // Example: value 40 of Maximum 100 with duration 600 seeks to position 240, in the
            // player's own units.
            Player.MediaPosition = (long)(Player.MediaDuration * ratio);

            sliderDrag = false;
        }


    }
}
