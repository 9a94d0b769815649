/*
 * Backs a challenge results view. The constructor looks up the challenge by ID and either starts a
 * download or calls the download handler at once, so the challenge reaches DownloadFinished on
 * both paths. The handler ignores events for other IDs, subscribes to the challenge's
 * SynchronizationFinished, and passes the challenge to the virtual DownloadFinished; each
 * successful sync calls DownloadFinished again. LoadResults turns raw results into ResultItem rows
 * for the Results property, using the current challenge to compute progress. DoUnsubscribe
 * detaches both handlers.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel.Challenge;
using alroVel.Synchronization;
using EvriNia.Helper;

namespace EvriNia.Challenges
{
    public class BaseResultsViewModel : SubscribedViewModelBase
    {
        /// <summary>
        /// Kept from the constructor argument so that download events for other challenges can be
        /// told apart and ignored.
        /// </summary>
        private readonly int challengeId;
        protected readonly dravivioChallengeManager manager;
        protected dravivioChallenge _challenge;
        public dravivioChallenge Challenge
        {
            get
            {
                return _challenge;
            }
            set
            {
                _challenge = value;
                NotifyOfPropertyChange(() => Challenge);
            }
        }
        public IReadOnlyList<ResultItem> Results
        {
            get
            {
                return _results;
            }
            set
            {
                _results = value;
                NotifyOfPropertyChange(() => Results);
            }
        }
        /// <summary>
        /// Starts as an empty list, so bindings see no rows rather than null before LoadResults
        /// runs.
        /// </summary>
        protected IReadOnlyList<ResultItem> _results = new List<ResultItem>();

        public BaseResultsViewModel(dravivioChallengeInfo challenge)
        {
            this.challengeId = challenge.ID;

            manager = IoC.Get<dravivioChallengeManager>();
            // Subscribed before the lookup, so a download that BeginDownloadChallengeDetail starts
            // cannot finish unobserved.
            manager.ChallengeDownloadFinished += manager_ChallengeDownloadFinished;
            Challenge = manager.GetChallengeByID(challengeId);
            if (Challenge == null)
            {
                manager.BeginDownloadChallengeDetail(challengeId);
            }
            else
            {
                // A challenge that is already held goes through the same handler as a downloaded
                // one, so subclasses see a single path.
                manager_ChallengeDownloadFinished(Challenge);
            }
        }

        void manager_ChallengeDownloadFinished(dravivioChallenge value)
        {
            // The manager event is shared by every listener, so a null value or one for a
            // different challenge ID is dropped here.
            if (value == null || value.Id != challengeId)
            {
                return;
            }
            // Attached once the challenge object exists, so every later successful sync refreshes
            // the view through DownloadFinished.
            value.SynchronizationFinished += Challenge_SynchronizationFinished;
            DownloadFinished(value);
        }

        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();
            if (Challenge != null)
            {
                // Only the challenge currently held in Challenge is detached; its handler was
                // attached in manager_ChallengeDownloadFinished.
                Challenge.SynchronizationFinished -= Challenge_SynchronizationFinished;
            }
            manager.ChallengeDownloadFinished -= manager_ChallengeDownloadFinished;
        }

        /// <summary>
        /// The base version only stores a non-null challenge. Overrides can call base first and
        /// then fill rows, for example through LoadResults.
        /// </summary>
        protected virtual void DownloadFinished(dravivioChallenge challenge)
        {
            if (challenge == null)
            {
                return;
            }
            Challenge = challenge;
        }

        void Challenge_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            if (success)
            {
                // Re-runs DownloadFinished with the held challenge so overrides can reload their
                // data; a failed sync leaves the view unchanged.
                DownloadFinished(Challenge);
            }
        }

        protected void LoadResults(dravivioChallengeResult[] results)
        {
            // Assigns a whole new list so the setter raises the change notification; a null array
            // throws inside Select.
            Results = results.Select(CreateResultItem).ToList();
        }

        protected ResultItem CreateResultItem(dravivioChallengeResult result)
        {
            // Progress reads _challenge and the segments read Challenge, which is the same field,
            // so a challenge must already be set or this throws. The flag image path is built from
            // the country code; for example, code "de" gives the absolute URI that UIImageHelper
            // returns for "flags/de.png".
            ResultItem resultItem = new ResultItem()
            {
                ChallengeRank = result.ChallengeRank,
                AvatarURL = result.AvatarURL,
                CountryCode = UIImageHelper.GetImageUri(string.Format("flags/{0}.png", result.CountryCode)).AbsoluteUri,
                UserName = result.UserName,
                Ranking = result.Ranking,
                Progress = _challenge.GetProgressForResult(result),
                DurationTimeSpan = result.DurationTimeSpan              
            };
            // Holds one progress value per result segment, in the same order as result.Segments.
            List<float> segments = new List<float>();
            foreach (var segment in result.Segments)
            {
                segments.Add(Challenge.GetProgressForResult(segment));
            }
            resultItem.Segments = segments.ToArray();

            return resultItem;
        }
    }
    
    /// <summary>
    /// A flat row for the results view; Segments holds the per-segment progress values that
    /// CreateResultItem computes.
    /// </summary>
    public class ResultItem
    {
        public string AvatarURL { get; set; }
        public string UserName { get; set; }
        public string CountryCode { get; set; }
        public int Ranking { get; set; }
        public int ChallengeRank { get; set; }
        public System.TimeSpan DurationTimeSpan { get; set; }        
        public float Progress { get; set; }
        public float[] Segments { get; set; }
    }
}
