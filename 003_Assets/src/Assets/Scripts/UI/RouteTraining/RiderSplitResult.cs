/*
 * Row views for per-rider split results. RiderSplitResult shows a rider's rank, name, avatar and
 * time. The leader sees its absolute time and others see their gap to LeaderTime.
 * MainRiderSplitResult is the main rider's row, fed a time difference and a signed position.
 * Assigning Result redraws the texts using the current Leader and LeaderTime, so those must be set
 * first. Assigning Leader only swaps the background. Each row downloads its avatar at most once,
 * tracked by avatarState.
 */
using Assets.Scripts.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class MainRiderSplitResult : RiderSplitResult
    {
        public void Init(string riderName, Color riderColor, int userID)
        {
            this.userName.text = riderName;
            this.avatarBackground.color = riderColor;
            var avatarUrl = DownloadManager.GetAvatarUrl(userID);
            LoadAvatar(avatarUrl);
        }

        public void UpdateTime(double timeDiff, int position)
        {
            time.text = TimeFormatter.Format(timeDiff, TimeFormat.Style12);
            // A positive position is shown as is; zero or negative shows its absolute value with
            // "+", so -2 becomes "2+". The rank stays hidden until ShowPosition.
            rank.text = $"{Mathf.Abs(position).ToString()}{(position > 0 ? string.Empty : "+")}"; //Riders.Count returns without main rider, and max position is +1, +2,...
            rank.enabled = false;
        }

        public void ShowPosition()
        {
            rank.enabled = true;
        }
    }
    
    public class RiderSplitResult : MonoBehaviour
    {
        private const string LeaderBackground = "UI/Splits/split_leader_background";
        private const string ResultBackground = "UI/Splits/split_result_background";

        /// <summary>
        /// Download progress; only NotStarted lets the parameterless LoadAvatar start a request.
        /// </summary>
        public enum AvatarDownloadState { NotStarted = 0, Loading = 1, Succeed = 2, Failed = 3 }

        private UserSplitResult result;
        public Text rank;
        public Text userName;
        public Image avatar;
        public Image avatarBackground;
        public Text time;

        private bool leader;
        private AvatarDownloadState avatarState;

        public UserSplitResult Result {
            get {
                return this.result;
            }
            set {
                this.result = value;
                SetResult();
            }
        }

        public double LeaderTime
        {
            get;
            set;
        }

        public bool Leader
        {
            get {
                return this.leader;
            }
            set {
                this.leader = value;
                SetResultBackground();
            }
        }

        private void SetResult()
        {
            this.rank.text = this.Result.position.ToString();
            this.userName.text = this.Result.name;
            // The leader shows its total time in Style10, and others show a difference in Style11;
            // for example 125.4 - 120.0 = 5.4 seconds.
            this.time.text = TimeFormatter.Format(this.Leader ? this.Result.time : this.Result.time - LeaderTime, this.Leader ? TimeFormat.Style10 : TimeFormat.Style11);
            // Colour cycles through RiderColors by position modulo the palette length.
            this.avatarBackground.color = this.Result == null ? VTColor.Blue : VTColor.RiderColors[this.Result.position % VTColor.RiderColors.Length];
        }

        private void SetResultBackground()
        {
            var img = GetComponent<Image>();
            // Loads the leader or plain background texture from Resources and wraps the whole
            // texture in a new sprite.
            Texture2D background = Resources.Load(this.Leader ? LeaderBackground : ResultBackground) as Texture2D;
            img.sprite = Sprite.Create(background, new Rect(0, 0, background.width, background.height), Vector2.zero);
            img.color = this.Leader ? Color.white : VTColor.Black;
        }

        public void LoadAvatar()
        {
            if (this.Result == null || this.avatarState != AvatarDownloadState.NotStarted)
                return;

            var avatarUrl = DownloadManager.GetAvatarUrl(this.Result.userId);
            LoadAvatar(avatarUrl);
        }

        public void UpdatePosition()
        {
            if(this.Result == null)
                return;

            // Shows one place lower without changing the stored Result.position; a row stored at
            // position 1 also loses its leader background.
            this.rank.text = (this.Result.position + 1).ToString();

            if (this.Result.position == 1)
                this.Leader = false;
        }

        protected void LoadAvatar(string avatarUrl)
        {
            // Set before the coroutine starts, so a repeated LoadAvatar() call during the download
            // returns early.
            this.avatarState = AvatarDownloadState.Loading;
            StartCoroutine(DownloadManager.LoadAvatarCoroutine(avatarUrl, new Action<Texture2D, string>((texture, error) =>
            {
                if (texture) {
                    this.avatar.gameObject.SetActive(true);
                    this.avatar.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    avatarState = AvatarDownloadState.Succeed;
                }
                else {
                    this.avatar.gameObject.SetActive(false);
                    avatarState = AvatarDownloadState.Failed;
                }
            }), 1 /*Maximum number of retries*/));
        }
    }
}
