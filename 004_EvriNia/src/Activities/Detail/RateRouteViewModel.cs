/*
 * Lets the user rate a route and add a comment. On load it publishes a "rating" content request,
 * and the answering SetRateRouteMessage supplies the route id and a completion callback. RatingSet
 * records the rating from a panel. Send posts the rating and comment through the route manager,
 * invokes the callback with "summary", and then publishes a success or error notification.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.User;
using log4net;
using System;
using EvriNia.Main;
using EvriNia.Properties;
using EvriNia.Routes;

namespace EvriNia.Activities.Detail
{
    public class RateRouteViewModel : SubscribedViewModelBase, IHandle<SetRateRouteMessage>
    {
        private const int COMMENT_LENGTH_LIMIT = 2000;
        private int routeId;
        private int rating;
        private string _comment = string.Empty;
        private readonly dravivioUser loggedUser;
        private dravivioRouteManager routeManager;
        private Action<string> ratingCompletedAction;

        public string Comment
        {
            get
            {
                return this._comment;
            }
            set
            {
                // Over-long input is dropped rather than truncated and raises no notification, so
                // a 2001-character paste leaves the previous Comment in place.
                if (value.Length > COMMENT_LENGTH_LIMIT)
                {
                    return;
                }
                this._comment = value;
                // CommentLength and ShowPlaceholder are computed from Comment, so they are
                // re-notified here to keep the counter and the placeholder in step.
                NotifyOfPropertyChange(() => this.Comment);
                NotifyOfPropertyChange(() => this.CommentLength);
                NotifyOfPropertyChange(() => this.ShowPlaceholder);
            }
        }

        public bool ShowPlaceholder
        {
            get { return Comment.Length == 0; }
        }

        public bool DoNotShow
        {
            // Backed directly by the application setting rather than a field, so every instance
            // reads and writes the same value.
            get { return Properties.Settings.Default.DoNotShowRouteRating; }
            set
            {
                Properties.Settings.Default.DoNotShowRouteRating = value;
                Properties.Settings.Default.SaveQuietly();
                NotifyOfPropertyChange(() => this.DoNotShow);
            }
        }

        public string CommentLength
        {
            get
            {
                return string.Format("{0}/{1}", Comment.Length, COMMENT_LENGTH_LIMIT);
            }
        }

        public RateRouteViewModel()
        {
            loggedUser = IoC.Get<dravivioApplicationBackend>().LoggedUser;
            routeManager = IoC.Get<dravivioApplicationBackend>().Routes;
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            _messenger.PublishOnUIThread(new RequestContentMessage("rating"));
        }

        public void RatingSet(RatingPanel panel)
        {
            this.rating = panel.Rating;
        }

        public async void Send()
        {
            // routeId and rating come from earlier calls to Handle and RatingSet; if either call
            // never ran, its value is still 0.
            var success = await routeManager.AddComment(routeId, rating, Comment);

            this.ratingCompletedAction.Invoke("summary");

            _messenger.PublishOnUIThread(success ? NotificationMessage.Info(Resources.txtCommentAdded) : NotificationMessage.Error(Resources.txtCommentError));
        }

        public void Handle(SetRateRouteMessage message)
        {
            this.routeId = message.RouteId;
            this.ratingCompletedAction = message.RatingCompletedAction;
        }
    }
}
