/*
 * Adapts a plain IList<T> to the list updater base, where both sides hold the same type. Each hook
 * of the base is answered by copying, adding to or removing from the wrapped list, or by calling
 * the delegates given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Synchronization
{
    public class dravivioSimpleListUpdaterHelper<T> : dravivioListUpdaterHelper<T, T>
    {
        IList<T> list;
        Action<T, T> updateAction;
        Func<T, Predicate<T>> equalPredicate;

        public dravivioSimpleListUpdaterHelper(IList<T> list, Func<T, Predicate<T>> equalPredicate, Action<T, T> updateAction)
        {
            this.list = list;
            this.equalPredicate = equalPredicate;
            this.updateAction = updateAction;
        }

        protected override List<T> ToList()
        {
            // Returns a new list, so the base works on a copy separate from the wrapped list while
            // items are added or removed.
            return list.ToList();
        }

        protected override Predicate<T> GetEqualPredicate(T otherItem)
        {
            return equalPredicate(otherItem);
        }

        protected override void AddItem(T otherItem)
        {
            // The other list's item instance itself is added, not a copy.
            list.Add(otherItem);
        }

        protected override void UpdateItem(T thizItem, T otherItem)
        {
            updateAction(thizItem, otherItem);
        }

        protected override void RemoveItem(T thizItem)
        {
            // IList.Remove removes the first element equal to the given item.
            list.Remove(thizItem);
        }
    }

}
