/*
 * Loads the sponsorship for a training type and id, then exposes its text and either an image or a
 * video URL to the view. SetData must be called before the view loads, because DoLoad fetches
 * using the stored type and id. IsReady becomes true only once a sponsorship arrives, and
 * unloading resets it along with both media URLs.
 */
using alroVel;
using alroVel.Activity;
using alroVel.Activity.Sponsorship;
using alroVel.Training;
using EvriNia.Helper;

namespace EvriNia.Training
{
    public class SponsorshipViewModel : ViewModelBase
    {
        private dravivioTrainingType _type;
        private int _id;
        private dravivioSponsorship _sponsorship = null;
        private bool _isReady;
        private string _text;
        private string _imageUrl;
        private string _videoUrl;

        private readonly dravivioActivityManager _activityManager;

        public SponsorshipViewModel(dravivioActivityManager activityManager)
        {
            _activityManager = activityManager;
        }

        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                _isReady = value;
                NotifyOfPropertyChange("IsReady");
            }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                _imageUrl = value.EmptyToNull();
                NotifyOfPropertyChange("ImageUrl");
            }
        }

        public string VideoUrl
        {
            get { return _videoUrl; }
            set
            {
                _videoUrl = value.EmptyToNull();
                NotifyOfPropertyChange("VideoUrl");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value.EmptyToNull();
                NotifyOfPropertyChange("Text");
            }
        }

        public void SetData(dravivioTrainingType type, int id)
        {
            _type = type;
            _id = id;
        }

        /// <summary>
        /// Does nothing until a sponsorship with a non-empty SponsorUrl has been loaded.
        /// </summary>
        public void OpenWeb()
        {
            if (
                    _sponsorship == null
                ||  string.IsNullOrEmpty(_sponsorship.SponsorUrl)
            ) {
                return;
            }
            
            OpenUriHelper.Open(_sponsorship.SponsorUrl);
        }

        /// <summary>
        /// Because this is async void, the fetch finishes after DoLoad has returned. A null result
        /// leaves IsReady and the content properties as they were.
        /// </summary>
        protected async override void DoLoad()
        {
            _sponsorship = await _activityManager.GetSponsorship(_type, _id);
            
            if (_sponsorship == null)
                return;

            IsReady = true;
            Text = _sponsorship.Text;
            
            // Only one of ImageUrl and VideoUrl is set, depending on the content type; any other
            // type sets neither.
            switch (_sponsorship.ContentType)
            {
                case dravivioContentType.Image:
                    ImageUrl = _sponsorship.ContentUrl;
                    break;

                case dravivioContentType.Video:
                    VideoUrl = _sponsorship.ContentUrl;
                    break;
            }
        }

        protected override void DoUnload()
        {
            IsReady = false;
            ImageUrl = null;
            VideoUrl = null;
        }
    }
}
