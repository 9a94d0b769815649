/*
 * Builds a challenge list panel grouped by calendar month. A subclass fills _challenges in
 * FilterChallenges, and Init then clears the StackPanel and adds one MonthlyChallengesView for
 * each month and year of DateFrom. PanelLoaded must run first: it stores the panel that Init
 * writes to and subscribes so that every finished manager synchronization rebuilds the panel.
 * Unloaded removes both subscriptions.
 */
using System;
using System.Linq;

using System.Windows.Controls;

using Caliburn.Micro;

using alroVel;
using alroVel.Challenge;
using alroVel.Synchronization;

namespace EvriNia.Challenges
{
    public class BaseChallengesViewModel : ViewAware
    {
        /// <summary>
        /// Set only by FilterChallenges overrides; the base leaves it null, and then Init adds
        /// nothing.
        /// </summary>
        protected dravivioChallengeInfo[] _challenges;

        protected StackPanel _itemsPanel;

        protected readonly IEventAggregator messanger;
        protected readonly dravivioChallengeManager manager;

        public BaseChallengesViewModel() : base()
        {
            messanger = IoC.Get<IEventAggregator>();
            manager = IoC.Get<dravivioChallengeManager>();
        }

        private void manager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            Init();
        }

        public virtual void PanelLoaded(StackPanel panel)
        {
            Loaded();
            // The panel is stored before Init runs because Init adds its month views to it.
            _itemsPanel = panel;
            Init();
        }

        protected virtual void FilterChallenges()
        {
        }

        private void Init()
        {
            FilterChallenges();
            if (_challenges == null)
                return;

            int currentMonth = -1;
            int currentYear = -1;

            if (_challenges.Length > 0)
            {
                _itemsPanel.Children.Clear();
            }

            foreach (var challenge in _challenges)
            {
                int moth = challenge.DateFrom.Month;
                int year = challenge.DateFrom.Year;

                // A month view is added the first time a month and year pair appears. For example,
                // DateFrom months Jan, Jan, Feb give two views, and the January view holds both
                // January challenges.
                if (moth != currentMonth || year != currentYear)
                {
                    _itemsPanel.Children.Add(new MonthlyChallengesView(_challenges.Where(c => c.DateFrom.Month == moth && c.DateFrom.Year == year).ToArray(), moth, year));
                    currentMonth = moth;
                    currentYear = year;
                }
            }
        }

        public void OpenDetail(dravivioChallengeInfo challenge)
        {
        }

        public void Loaded()
        {
            messanger.Subscribe(this);
            manager.SynchronizationFinished += manager_SynchronizationFinished;
        }

        public void Unloaded()
        {
            messanger.Unsubscribe(this);
            manager.SynchronizationFinished -= manager_SynchronizationFinished;
        }
    }
}
