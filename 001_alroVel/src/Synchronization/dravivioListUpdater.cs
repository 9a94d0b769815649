using System;
using System.Collections.Generic;


namespace alroVel.Synchronization
{
	/// <summary>
	/// - Cílem této helper třídy je zajistit polymorfický update/sjednocování.
	/// 
	/// Tato implementace počítá s metodou UpdateList, již je nutné předat objekt IEnumerable<U>, aby s ním
	/// mohla být provedena operace sjednocení.
	/// </summary>
	public abstract class dravivioListUpdaterHelper<T/*this*/, U/*other*/>
	{
		#region Public metods
		/// <summary>
		/// Metoda dostane other objekt a začne jeho porovnávat prostřednictvím implementovaných metod (viz. GetEqualPredicate).
		/// Metody jsou odděleny od jádra, protože jinak to nebude generické.
		/// </summary>
		public void UpdateList(IEnumerable<U> other)
		{
			// Matched items are taken out of this working copy, so after the loop it holds only
			// the items that have no counterpart in other.
			List<T> thizList = ToList();

			foreach (U otherItem in other)
			{
				// Only the first match counts. If other holds the same key twice, the second one
				// finds nothing here (its match was already removed) and goes to AddItem.
				int thizIdx = thizList.FindIndex(GetEqualPredicate(otherItem));

				if (thizIdx >= 0) // Je stejná, v tomto případě nějaké stejnojmenné, updatneme ji
				{
					UpdateItem(thizList[thizIdx], otherItem);
					// Removing the match means each item of this list is updated at most once.
					thizList.RemoveAt(thizIdx); // Tažením z původního seznamu zefektivňujeme i tuhle procedůru, takže na konci již uvažujeme pouze záznamy nejedinečné
				}
				else
				{
					AddItem(otherItem);
				}
			}

			// Na konci thizList si nechává jednotlivé záznamy, které v druhé kolekci nebyly nalezeny => tak je odstraníme
			foreach (T thizItem in thizList)
			{
				// Removals run only after all updates and adds.
				RemoveItem(thizItem);
			}
		}
		#endregion Public metods

		protected dravivioListUpdaterHelper()
		{
		}

		#region Virtual Methods
		protected abstract List<T> ToList();
		protected abstract Predicate<T> GetEqualPredicate(U otherItem);
		protected abstract void AddItem(U otherItem);
		protected abstract void UpdateItem(T thizItem, U otherItem);
		protected abstract void RemoveItem(T thizItem);
		#endregion Virtual Methods

	} // END public class dravivioListUpdaterHelper<T/*this*/, U/*other*/>

} // END namespace
