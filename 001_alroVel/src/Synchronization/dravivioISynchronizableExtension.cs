/*
 * Extension helpers over dravivioISynchronizable that walk its SubSyncObjects and turn the
 * event-based synchronization into awaitable tasks. The async methods all go through
 * SynchronizeAsyncTemplate, which subscribes to SynchronizationFinished, either starts a run or
 * joins one already running, and completes a TaskCompletionSource from that event. The public
 * wrappers differ only in which start call they pass and in how they map a null result. A static
 * set keeps each pending object and its callback referenced until that wait ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Threading;


namespace alroVel.Synchronization
{
	public static class dravivioISynchronizableExtension
	{
		/// <summary>
		/// Clears the timestamp on this object first, then recursively on every sub-object at every
		/// depth.
		/// </summary>
		public static void ClearAllLastSynchronizationTimestamps(this dravivioISynchronizable thiz)
		{
			thiz.ClearLastSynchronizationTimestamp();

			dravivioISynchronizable[] subItems = thiz.SubSyncObjects;
			if (subItems != null)
			{
				foreach (var item in subItems)
				{
					ClearAllLastSynchronizationTimestamps(item);
				}
			}
		}
		/// <summary>
		/// Looks only at this object and its direct sub-objects, not deeper levels, and skips null
		/// entries.
		/// </summary>
		public static bool SynchronizationAnyRunning(this dravivioISynchronizable thiz)
		{
			if (thiz.SynchronizationRunning)
			{
				return true;
			}

			dravivioISynchronizable[] subItems = thiz.SubSyncObjects;
			if (subItems != null)
			{
				foreach (var item in subItems)
				{
					if (item != null)
					{
						if (item.SynchronizationRunning)
						{
							return true;
						}
					}
				}
			}

			return false;
		}
		public static bool LastSynchronizationTimestampOlder(this dravivioISynchronizable thiz, TimeSpan timeSpan)
		{
			// MinValue marks an object that was never synchronized, so it always counts as older.
			if (thiz.LastSynchronizationTimestamp == DateTime.MinValue)
			{
				return true;
			}

			// Example: with timeSpan of 1 h and a last sync 2 h ago, 2 h > 1 h gives true.
			return (DateTime.Now.Subtract(thiz.LastSynchronizationTimestamp)) > timeSpan;
		}

		public static async Task<bool?> SynchronizeAsync(
				  this dravivioISynchronizable thiz
				, CancellationToken ct = default(CancellationToken))
		{
			return await SynchronizeAsyncTemplate(thiz, s => s.Synchronize(), ct);
		}
		public static async Task<bool> SynchronizeAsync2(
				  this dravivioISynchronizable thiz
				, CancellationToken ct = default(CancellationToken))
		{
			bool? ret = await SynchronizeAsyncTemplate(thiz, s => s.Synchronize(), ct);
			// A null result means nothing was started, and it counts as success here; only an
			// explicit failure gives false.
			return ret == false ? false/*only when failed*/ : true; 
		}
		public static async Task<bool> ForceSynchronizeAsync(
				  this dravivioISynchronizable thiz
				, CancellationToken ct = default(CancellationToken))
		{
			bool? ret = await SynchronizeAsyncTemplate(thiz, s => s.ForceSynchronize(), ct);

			// Here null counts as failure, so the result is true only when a run actually finished
			// successfully.
			return ret == true /*only when success*/ ? true : false;
		}

		public static async Task<bool?> SynchronizeAsyncTemplate(
			  dravivioISynchronizable thiz
			, Func<dravivioISynchronizable, bool> syncAction
			, CancellationToken ct)
		{
			var completionSource = new TaskCompletionSource<bool>();
			dravivioSynchronizableFinishAction callback = (sender, success) =>
			{
				completionSource.TrySetResult(success);
			};

			// Subscribed before the run starts, so a finish raised while syncAction is still
			// running still completes the source.
			thiz.SynchronizationFinished += callback;

			bool? ret = null;
			// Cancelling the token cancels the task, so the await throws an
			// OperationCanceledException instead of returning a value.
			var ctRegistration = ct.Register(() => completionSource.TrySetCanceled());
			try
			{
				// If a run is already going, the call waits for that run's finish event and does
				// not start a new one; if nothing started, ret stays null.
				if (thiz.SynchronizationAnyRunning() || syncAction(thiz))
				{
					var testHolderHandlerTriple = Tuple.Create(thiz, callback);
					// Keeps a reference to the object and its callback for as long as the await
					// lasts.
					SynchronizeAsyncTemplateHolder.Add(testHolderHandlerTriple);
					try
					{
						ret = await completionSource.Task;
					}
					finally
					{
						SynchronizeAsyncTemplateHolder.Remove(testHolderHandlerTriple);
					}
				}
			}
			finally
			{
				ctRegistration.Dispose();
				// Unsubscribing in finally detaches the callback after success, failure,
				// cancellation or an exception from syncAction.
				thiz.SynchronizationFinished -= callback;
			}

			return ret;
		}

		private static HashSet<Tuple<dravivioISynchronizable, dravivioSynchronizableFinishAction>> SynchronizeAsyncTemplateHolder
			= new HashSet<Tuple<dravivioISynchronizable, dravivioSynchronizableFinishAction>>();
	} // END public static class dravivioISynchronizableExtension

} // END namespace
