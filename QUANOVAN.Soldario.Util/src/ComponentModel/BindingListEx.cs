/*
 * A binding list that adds sorting by a property and one-step moves of items. Sorting rewrites the
 * list in sorted order and records the property and direction, which the overridden sort
 * properties report to bound controls. MoveUp and MoveDown swap an item with its neighbour and
 * raise an ItemMoved notice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace QUANOVAN.Soldario.Util.ComponentModel
{
    public class BindingListEx<T> : BindingList<T>
    {
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        protected override bool SupportsSortingCore => true;

        private bool _isSorted;
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        protected override void ApplySortCore(PropertyDescriptor pProp, ListSortDirection pDirection)
        {
            // Sorting works on a copy, then SetItem writes each slot back, and one Reset event at
            // the end tells bound views to reload.
            var items = new List<T>(Items);
            items.Reverse();
            items.Sort(new PropComparer<T>(pProp, pDirection));
            for (var i = 0; i < Count; i++)
            {
                SetItem(i, items[i]);
            }
            _isSorted = true;
            _sortPropertyDescriptor = pProp;
            _sortDirection = pDirection;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, pProp));
        }

        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        protected override bool IsSortedCore => _isSorted;

        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        protected override void RemoveSortCore()
        {
            // Only the flag is cleared; the items keep their sorted order, and the stored property
            // and direction stay.
            _isSorted = false;
        }

        private ListSortDirection _sortDirection;
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        protected override ListSortDirection SortDirectionCore => _sortDirection;

        private PropertyDescriptor _sortPropertyDescriptor;
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        protected override PropertyDescriptor SortPropertyCore => _sortPropertyDescriptor;

        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        public void MoveUp(T item)
        {
            var index = IndexOf(item);
            // Index -1 (not found) and index 0 (already first) both leave the list unchanged.
            if (index < 1)
            {
                return;
            }
            SetItem(index, this[index - 1]);
            SetItem(index - 1, item);
            // The arguments are the new index, then the old one: moving the item at 3 reports new
            // 2, old 3.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, index - 1, index));
        }

        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode")]
        public void MoveDown(T item)
        {
            var index = IndexOf(item);
            if (index == -1)
            {
                return;
            }
            // The last item cannot move down, and an item that is not found is also ignored.
            if (index == Count - 1)
            {
                return;
            }
            SetItem(index, this[index + 1]);
            SetItem(index + 1, item);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemMoved, index + 1, index));
        }
    }
}
