using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Activity
{
	/// <summary>
	/// Merges the server's activity list into the local list. It adds new entries, updates matched
	/// ones and drops those gone from the server.
	/// </summary>
	public class dravivioActivityInfoSynchronizer : dravivioSynchronizer
	{
		private dravivioApiOperationFindActivity opFind;
		private dravivioSynchronizableCollection<dravivioActivityInfo> infoList;

		dravivioWeakEvent<System.EventHandler<List<dravivioActivityInfo>>> _ActivitiesRemoved;
		public event System.EventHandler<List<dravivioActivityInfo>> ActivitiesRemoved {
			add {
				_ActivitiesRemoved += value;
			}
			remove {
				_ActivitiesRemoved -= value;
			}
		}

		public dravivioActivityInfoSynchronizer ()
		{
		}

		protected override void DeallocOperations ()
		{
			if (opFind != null) {
				opFind.onFinish -= opFind_onFinish;
				opFind = null;
			}
		}

		#region implementovane atributy metody synhronzace
		public override bool SynchronizationRunning {
			get {
				// Running lasts from Synchronize until DeallocOperations clears opFind.
				return opFind != null;
			}
		}
		#endregion

		#region Obsluha operaci
		void opFind_onFinish(dravivioApiOperation op)
		{
			if (!op.Success) {
				SynchronizationFail();
				return;
			}

			var waitingList = new List<dravivioActivityInfo>(infoList); // kopie seznamu, pouziva se jeste nize

			// activities
			var result = opFind.Result;
			// A server entry matches a local one with the same Id, or a locally created one
			// starting within 2 seconds. Only the first match is used.
			foreach (var info in result) {
				// find item on local list
				var localInfo = (
					from i in waitingList
					where i.Id == info.Id ||    // vyhledej ID
					(i.CreatedLocally && i.IsAboutSame(info)) //vyhledej aktivitu lokalne vytvorenou, ktera chybi
					select i
				).FirstOrDefault();

				if (localInfo == null) {
					infoList.Add(info);
				}
				else {
					// Each matched local entry is taken off the waiting copy, so it cannot match a
					// second server entry.
					localInfo.Update(info);

					// remove item from copied list - will remove itens remaining unsynchronized after finishing
					waitingList.Remove(localInfo);
				}
			}

			// odstraneni aktivit, ktere uz na serveru nejsou
			var removedActivities = waitingList.Where(i => !i.CreatedLocally).ToList();
			// Leftover entries that are not locally created are removed. Locally created ones stay
			// because the server cannot know them yet.
			infoList.RemoveAll(i => removedActivities.Contains(i));

			if (removedActivities.Count > 0) {
				CallEvent(_ActivitiesRemoved, this, removedActivities);
			}

			// Saves without starting another synchronization.
			infoList.SaveWithoutSynchronization();

			SynchronizationSucceed();
		}
		#endregion

		/// <summary>
		/// Returns false without starting an operation when the base call fails.
		/// </summary>
		public override bool Synchronize()
		{
			// ensure activity list
			infoList = ObjectForSynchronization as dravivioSynchronizableCollection<dravivioActivityInfo>;

			// base call - object allocation
			if (!base.Synchronize())
				return false;

			// operation allocation
			opFind = new dravivioApiOperationFindActivity(infoList.ListOwner);
			opFind.onFinish += opFind_onFinish;

			opFind.Start();

			return true;
		}
	}
}
