/*
 * Copies property values from one object onto another by reflection. Public properties are matched
 * by name and exact type, and a pair is used only if it is writable on the target and readable on
 * the source. Target properties marked DoNotSynchronize are skipped.
 */
using System;
using System.Linq;
using System.Reflection;


namespace alroVel.Synchronization
{

	public static class dravivioUpdateHelper
	{
		/// <summary>
		/// Updateuje tento objekt ze vstupnim stejnym objektem tak, aby byly objekty skoro identicke. 
		/// </summary>
		public static void UpdateFromObject(this object thiz, object obj)
		{
			var query =
				from thisProp in thiz.GetType().GetProperties()
				join objProp in obj.GetType().GetProperties() on
					new { thisProp.Name, type = thisProp.PropertyType } equals new { objProp.Name, type = objProp.PropertyType }
				where thisProp.CanWrite && objProp.CanRead
				select new { thisProp, objProp };

			foreach (var t in query)
			{
				PropertyInfo thisProp = t.thisProp;
				// Only the first dravivioSynchronizationMark declared directly on the target
				// property is checked; inherited attributes are ignored because inherit is false.
				object[] parameters = thisProp.GetCustomAttributes(typeof(dravivioSynchronizationMark), false);

				// not fit, suppress
				if ((parameters.Length > 0) && (((dravivioSynchronizationMark)parameters[0]).SynchronizationType == dravivioSynchronizationMark.dravivioSynchronizationMarkType.DoNotSynchronize))
				{
					continue;
				}

				// A SecurityException skips the property silently; any other failure stops the
				// copy with the property's name in the message, leaving the properties copied
				// before it already set.
				try
				{
					thisProp.SetValue(thiz, t.objProp.GetValue(obj));
				}
				catch (System.Security.SecurityException)
				{
				}
				catch (Exception e)
				{
					throw new ApplicationException("Error during updating object property=" + thisProp.Name, e);
				}
			}
		}


	} // END public static class dravivioUpdateHelper

} // END namespace
