/*
 * Switches the nearby-rider panel between a detailed and a mini view with hide and show
 * animations, following what NearbyListScript reports. Each frame, Update applies the current view
 * to the panel chrome, then compares the view the list wants (ShowDetailedInfo) with the one
 * shown. The first decision is shown at once. Later changes go through Hide, which waits, checks
 * again, plays the hide animation, then calls Show to flip the view and set the list's
 * DetailedItems. animationDelayStarted allows only one pending Hide at a time, and the recorded
 * animation start lets a stuck change be reset after a timeout.
 */
using Assets.Scripts.Utils.UI;
using Assets.Scripts.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VTFW.Utils;

namespace Assets.Scripts.UI.NearbyList
{
    public class NearbyListAnimatorScript : PhoneSizeScalingScript
    {
        enum ViewType { Undefined, Detail, Mini }

        private const float AnimationDuration = 1.0f;
        private const float AnimationDelay = 3.0f;
        private const string AnimationShow = "ShowNearbyList";
        private const string AnimationHide = "HideNearbyList";

        Animator animator;

        ViewType currentViewType;

        bool animationDelayStarted;
        bool animationTimedOut;

        /// <summary>
        /// long.MinValue marks that no animation has started yet; CheckAnimationTimeout treats it
        /// as not timed out.
        /// </summary>
        long animationStart = long.MinValue;

        public Image panelHeader;
        public Image panelFooter;

        public Canvas nearbyRidersCanvas;

        public NearbyListScript nearbyList;

        public bool AnimationInProgress;

        protected override void Start()
        {
            base.Start();

            animator = GetComponent<Animator>();
        }

        void Update()
        {
            SetPanel();

            if (!nearbyList.RidersChecked)
                return;

            ViewType viewType = nearbyList.ShowDetailedInfo ? ViewType.Detail : ViewType.Mini;

            if (viewType != currentViewType)
            {
                logger.Info($"View type changed! currentViewType = {currentViewType}, new viewType = {viewType}");

                // While AnimationInProgress is set, a change is handled only once the last
                // animation has run past its timeout, which also resets the shown view to
                // Undefined.
                if (AnimationInProgress && !CheckAnimationTimeout())
                {
                    return;
                }

                animationTimedOut = false;

                // Nothing is on screen to hide on the first decision or after a timeout reset, so
                // the wanted view is shown directly.
                if (currentViewType == ViewType.Undefined)
                {
                    Show(viewType);

                    return;
                }

                // This is reached every frame while the views differ; Hide's animationDelayStarted
                // guard drops the repeated starts.
                StartCoroutine(Hide());
            }
        }

        IEnumerator Hide()
        {
            if (animationDelayStarted)
                yield break;

            animationDelayStarted = true;

            // The delay lets short flickers settle: if the rider count drops to one and returns
            // within 3 s, CheckStopViewChange finds the shown view matches again and nothing
            // animates.
            yield return new WaitForSeconds(AnimationDelay);

            if (CheckStopViewChange())
            {
                logger.Info("Nearby list is back at its previous state, dont change the view");

                animationDelayStarted = false;

                yield break;
            }

            StartAnimation(AnimationHide);

            yield return new WaitForSeconds(AnimationDuration);

            // Show runs once the hide animation's duration has passed, so the content swap happens
            // while the panel is hidden.
            Show();
        }

        void Show(ViewType viewType = ViewType.Undefined)
        {
            // With no argument the view toggles: Detail becomes Mini, and Mini or Undefined
            // becomes Detail.
            currentViewType = viewType == ViewType.Undefined ? (currentViewType == ViewType.Detail ? ViewType.Mini : ViewType.Detail) : viewType;
            nearbyList.DetailedItems = currentViewType == ViewType.Detail;

            // Clearing the flag lets the next view change start a new Hide.
            animationDelayStarted = false;

            StartAnimation(AnimationShow);
        }

        bool CheckStopViewChange()
        {
            // True when the shown view already matches what the list now wants.
            return (currentViewType == ViewType.Detail && nearbyList.ShowDetailedInfo) || (currentViewType == ViewType.Mini && !nearbyList.ShowDetailedInfo);
        }

        void SetPanel()
        {
            // Header and footer appear only in the detail view and never in phone layout; the
            // backgrounds and mask below follow the detail view alone.
            panelHeader.gameObject.SetActive(currentViewType == ViewType.Detail && !phoneSize);
            nearbyRidersCanvas.GetComponent<Image>().enabled = currentViewType == ViewType.Detail;
            panelFooter.gameObject.SetActive(currentViewType == ViewType.Detail && !phoneSize);
            GetComponent<Mask>().enabled = currentViewType == ViewType.Detail;
            GetComponent<Image>().enabled = currentViewType == ViewType.Detail;
        }

        void StartAnimation(string animationName)
        {
            
            logger.Info("Start animation " + animationName);

            animator.Play(animationName);

            animationStart = DateTime.Now.Ticks;
        }

        bool CheckAnimationTimeout()
        {
            if (animationStart == long.MinValue)
            {
                return false;
            }

            // The limit is AnimationDuration plus 1.1 s, i.e. 2.1 s or 21,000,000 ticks.
            if (DateTime.Now.Ticks - animationStart > TimeSpan.FromSeconds(AnimationDuration + 1.1).Ticks)
            {
                logger.Info("Animation timed out");

                // With the view reset to Undefined, Update shows the wanted view directly instead
                // of hiding first.
                currentViewType = ViewType.Undefined;
                animationDelayStarted = false;
                animationStart = long.MinValue;

                return true; ;
            }

            return false;
        }

        public override void SetPhoneSize()
        {
            phoneSize = true;
        }

    }
}
