/*
 * Fills the route results dialog from the training controller's stored records plus the rider's
 * own result. AddResults loads the records itself if Start has not done so yet. The base class
 * then decides whether to build the dialog and supplies the time it uses. The user result is
 * merged into the records, ranked, and given one row each, and its own row is set separately.
 */
using Assets.Scripts.Network.ResponseHandlers;
using Assets.Scripts.Utils.Formatters;
using AssetPackage;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VTFW.Utils;



namespace Assets.Scripts.UI.Results
{
	public class RouteResultsDialogScript : BaseResultsDialogScript
	{		
        protected override void Start()
        {
            AllResults = trainingController.Records.ToList();
            base.Start();
        }

        public override void AddResults(Riders.RealRider rider, double userFinishTime)
        {
            double mt;

            if (AllResults == null)
            {
                AllResults = trainingController.Records.ToList();
            }

            if (!ShouldInitializeResults(userFinishTime, out mt))
            {
                return;
            }

            Routes.Splits.UserSplitResult userResult = GetUserResult(rider, userFinishTime, mt, AllResults, false);

            List<Routes.Splits.UserSplitResult> results = GetResults(userResult);

            SetPanelHeight(results.Count);

            for (int i=0; i<results.Count; i++)
                CreateResult(results[i], mt, i);

            SetUserResult(result, userResult, mt);

            dialogSet = true;
        }

        protected override List<Routes.Splits.UserSplitResult> GetResults(Routes.Splits.UserSplitResult userResult)
        {
            List<Routes.Splits.UserSplitResult> r;

            if (AllResults != null && AllResults.Count > 0)
            {
                r = AllResults.ToList();
            }
            else
            {
                r = new List<Routes.Splits.UserSplitResult>();
            }

            r.Add(userResult);

            int n = 0;
            // Rows are sorted by time, fastest first, cut to 3 on phones and 5 otherwise, then
            // numbered from 1. A user who is sixth fastest on a tablet is left out of the rows.
            r = r.OrderBy(res => res.time).Take(Utils.UI.UIUtils.IsPhone ? 3 : 5).ToList();
            r.ForEach(res => res.position = ++n);

            return r;
        }

    }
}
