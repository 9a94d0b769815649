/*
 * Keeps a video slider and the player position in step both ways, and hands the player to the view
 * model. Each direction queues its update on the dispatcher and sets a flag while it writes, so
 * the other side's change event does not echo back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Training;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace EvriNia.OtherRides.Training
{
	public partial class TrainingView : TrainingBase
	{
		/// <summary>
		/// True while the slider value is being written to the player, so position events then
		/// leave the slider alone.
		/// </summary>
		private bool sliderDrag;

		/// <summary>
		/// True while the player position is being written to the slider, so that slider change is
		/// not sent back to the player.
		/// </summary>
		private bool sliderMediaChange;

		public TrainingView()
		{
			this.InitializeComponent();
			((MediaSeekingPlayer)this.videoPlayer.MediaUriPlayer).MediaPositionChanged += this.MediaUriPlayer_MediaPositionChanged;
			this.videoPlayerSlider.ValueChanged += this.VideoPlayerSlider_ValueChanged;
			(base.DataContext as TrainingViewModel).VideoPlayer = this.videoPlayer;
		}

		private void MediaUriPlayer_MediaPositionChanged(object sender, EventArgs e)
		{
			if (!this.sliderDrag)
			{
				base.Dispatcher.BeginInvoke(new Action(this.ChangeSlideValue), new object[0]);
			}
		}

		private void ChangeSlideValue()
		{
			if (!this.sliderDrag && this.videoPlayer.MediaDuration > 0)
			{
				this.sliderMediaChange = true;
				// Position as a fraction of duration: 30 of 120 gives 0.25, so a slider with
				// Maximum 10 is set to 2.5.
				double value = (double)this.videoPlayer.MediaPosition / (double)this.videoPlayer.MediaDuration;
				this.videoPlayerSlider.Value = this.videoPlayerSlider.Maximum * value;
				this.sliderMediaChange = false;
			}
		}

		private void ChangeMediaPosition()
		{
			if (!this.sliderMediaChange)
			{
				this.sliderDrag = true;
				double num = this.videoPlayerSlider.Value / this.videoPlayerSlider.Maximum;
				this.videoPlayer.MediaPosition = (long)(this.videoPlayer.MediaDuration * num);
				this.sliderDrag = false;
			}
		}

		private void VideoPlayerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!this.sliderMediaChange)
			{
				base.Dispatcher.BeginInvoke(new Action(this.ChangeMediaPosition), new object[0]);
			}
		}
	}
}
