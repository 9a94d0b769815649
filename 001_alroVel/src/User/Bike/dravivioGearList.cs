/*
 * Keeps a bike's gears sorted by ascending ratio and tracks one selected gear that can be stepped
 * up or down. Add skips items already contained and then re-sorts. Insert ignores its index and
 * goes through Add. Any item property change also triggers a re-sort, so index order follows
 * ratio. Selection changes are published through a weak event, and SelectedGear corrects a stale
 * selection when it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace alroVel.User.Bike
{
    public class dravivioGearList : dravivioCollectionNotificator<dravivioGear>
    {
        /// <summary>
        /// May be null or point at a gear no longer in the list. The SelectedGear getter corrects
        /// it on read.
        /// </summary>
        dravivioGear selectedGear;

        dravivioWeakEvent<GenericValueAction<dravivioGear>> _SelectedGearChanged;
        public event GenericValueAction<dravivioGear> SelectedGearChanged
        {
            add { _SelectedGearChanged += value; }
            remove { _SelectedGearChanged -= value; }
        }

        /// <summary>
        /// An item the list already contains is ignored. Otherwise it is appended and the whole
        /// list re-sorted, so the new gear lands at its ratio position.
        /// </summary>
        public override void Add(dravivioGear item)
        {
            if (this.Contains(item))
                return;
            base.Add(item);
            SortByRatio();
        }

        public override bool Remove(dravivioGear item)
        {
            // Clears the selection when the selected gear itself is removed, so the next read
            // falls back to the first gear.
            if (ReferenceEquals(this.selectedGear, item))
            {
                this.selectedGear = null;
            }
            return base.Remove(item);
        }

        public dravivioGear SelectedGear
        {
            get
            {
                // Falls back to the lowest-ratio gear when nothing valid is selected. With an
                // empty list, a detached 39-23 gear is created and kept. That gear is not in the
                // list, so IndexOf gives -1, and the first read after gears exist replaces it.
                // Neither fallback raises SelectedGearChanged.
                if ((this.selectedGear == null || !this.Contains(this.selectedGear)) && this.Count > 0)
                {
                    selectedGear = this[0];
                }
                if (selectedGear == null)
                {
                    selectedGear = new dravivioGear(39, 23);
                }
                return this.selectedGear;
            }
            set
            {
                // A gear not in the list is ignored without raising the event.
                if (!Contains(value))
                    return;
                this.selectedGear = value;
                CallEvent(_SelectedGearChanged, selectedGear);
            }
        }

        /// <summary>
        /// Index in ratio order. It is -1 when the selection is the detached default of an empty
        /// list.
        /// </summary>
        public int SelectedGearIndex
        {
            get
            {
                return IndexOf(SelectedGear);
            }
            set
            {
                // Goes through the SelectedGear setter, so the change event is raised.
                SelectedGear = this[value];
            }
        }

        /// <summary>
        /// Moves to the next higher ratio. Returns false with an empty list or at the last index;
        /// for example, with 22 gears and index 21 selected, nothing changes.
        /// </summary>
        public bool GearUp()
        {
            if (this.Count == 0)
            {
                return false;
            }
            if (SelectedGear == null)
            {
                return false;
            }

            var index = IndexOf(SelectedGear);
            if (index == this.Count - 1)
            {
                return false;
            }

            SelectedGear = this[index + 1];
            return true;
        }

        /// <summary>
        /// Mirror of GearUp: steps to the next lower ratio and stops at index 0.
        /// </summary>
        public bool GearDown()
        {
            if (this.Count == 0)
            {
                return false;
            }
            if (SelectedGear == null)
            {
                return false;
            }

            var index = IndexOf(SelectedGear);
            if (index == 0)
            {
                return false;
            }

            SelectedGear = this[index - 1];
            return true;
        }

        /// <summary>
        /// Position is decided by ratio, so the requested index is dropped and the item is added
        /// and sorted like any other.
        /// </summary>
        public override void Insert(int index, dravivioGear item)
        {
            Add(item);
        }

        /// <summary>
        /// A count change alters the ratio, so the list is re-sorted first. Handlers reached
        /// through the base then see the new order.
        /// </summary>
        protected override void propChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SortByRatio();
            base.propChanger_PropertyChanged(sender, e);
        }
        private void SortByRatio()
        {
            // Takes the write lock on rwLockList so no holder of that lock sees the list mid-sort.
            // List.Sort is not stable, so gears with equal ratios, e.g. 34-17 and 50-25 (both
            // 2.0), may swap places.
            rwLockList.EnterWriteLock();
            try
            {
                internalList.Sort((s1, s2) => s1.GearRatio.CompareTo(s2.GearRatio));
            }
            finally
            {
                rwLockList.ExitWriteLock();
            }
        }
    }
}
