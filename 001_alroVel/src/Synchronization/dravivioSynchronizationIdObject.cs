/*
 * Adds a server-assigned integer Id to synchronizable objects, with int.MinValue marking an object
 * that has no Id yet. The Id can be set only once. CreatedLocaly reports the unset state, and
 * ShouldSynchronizeSelf forces synchronization while it holds. UpdateFromObject copies the Id from
 * an incoming object only when that object has an Id and this one does not.
 */
using System.Xml.Serialization;

namespace alroVel.Synchronization
{
	public abstract class dravivioSynchronizationIdObject : dravivioSynchronizationObject
	{
		#region Implementation

		/// <summary>
		/// Returns ID if objetk is setup. null if it's null
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		public static int? GetIdOrNull(dravivioSynchronizationIdObject o)
		{
			if (o != null)
				return o.Id;
			return null;
		}

		#endregion

		#region Member variables
		protected int _id = int.MinValue;
		#endregion
		#region dravivioIStorage implementation

		/// <summary>
		/// web id ownly
		/// </summary>

		[dravivioSynchronizationMark(false)]
		[XmlAttribute("id")]
		public int Id
		{
			get { return _id; }
			set
			{
				// A second assignment throws even with an equal value, so Id must be set only
				// while it is still int.MinValue.
				if (_id != int.MinValue)
					throw new System.Security.SecurityException("Web Id cannot be remodified. can be just one-time set");
				_id = value;
			}
		}

		[XmlIgnore]
		public bool CreatedLocaly
		{
			get{return _id == int.MinValue;}
		}

		
		#endregion
		#region Synchronization varibales
		protected override bool ShouldSynchronizeSelf()
		{
			if (CreatedLocaly)
				return true;


			return base.ShouldSynchronizeSelf();
		}

		public override void UpdateFromObject(dravivioSynchronizationObject obj)
		{
			base.UpdateFromObject(obj);

			// Overwrite the locally internal ID with server info
			dravivioSynchronizationIdObject item = obj as dravivioSynchronizationIdObject;
			if (item != null)
				if (CreatedLocaly == true && item.CreatedLocaly == false)
					Id = item.Id;
		}
		#endregion
	}

}
