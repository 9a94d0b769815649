/*
 * Factory methods for dravivioSimpleListUpdaterHelper<T>, letting callers define item matching
 * either as a predicate builder or as a key selector.
 */
using System;
using System.Collections.Generic;


namespace alroVel.Synchronization
{
	/// <summary>
	/// Utility, zajistí updatování listu podle jeho druhého listu.
	/// </summary>
	public static class dravivioSimpleListUpdaterHelper
	{
		/// <summary>
		/// The predicate builder takes an item from the other list and returns a test that finds
		/// its counterpart in this list.
		/// </summary>
		public static dravivioSimpleListUpdaterHelper<T> Create<T>(
			IList<T> list,
			Func<T, Predicate<T>> equalPredicate,
			Action<T, T> updateAction)
		{
			return new dravivioSimpleListUpdaterHelper<T>(list, equalPredicate, updateAction);
		}

		public static dravivioSimpleListUpdaterHelper<T> Create<T, TProp>(
			IList<T> list,
			Func<T, TProp> equalProperty,
			Action<T, T> updateAction)
		{
			return new dravivioSimpleListUpdaterHelper<T>(list, EqualPredicate(equalProperty), updateAction);
		}

		public static Func<T, Predicate<T>> EqualPredicate<T, TProp>(Func<T, TProp> equalProperty)
		{
			// For a key selector n => n.UniqueId and an item with key (5, 2), the returned
			// predicate is true for every item whose key equals (5, 2) under
			// EqualityComparer<TProp>.Default.
			return (to) => new Predicate<T>((T t) => EqualityComparer<TProp>.Default.Equals(equalProperty(t), equalProperty(to)));
		}

	} // END public static class dravivioSimpleListUpdaterHelper

} // END namespace
