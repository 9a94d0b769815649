/*
 * Ties a synchronizable collection of activity infos to its owner and, when a synchronizer is
 * given, registers the collection as the object that synchronizer works on.
 */
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Activity
{
	/// <summary>
	/// Serializable class for backups
	/// </summary>
	public class dravivioActivityInfoList : dravivioSynchronizableCollection<dravivioActivityInfo>
	{
		public dravivioActivityInfoList(dravivioUser listOwner, dravivioSynchronizer synchronizer) : base(listOwner)
		{
			_synchronizer = synchronizer;

			if (synchronizer != null) {
				synchronizer.ObjectForSynchronization = this;
			}
		}
	}
}
