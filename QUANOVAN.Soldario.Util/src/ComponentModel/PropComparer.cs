/*
 * Compares two objects by the value of one property in a given direction. Nulls sort before
 * non-null values when ascending and after them when descending. Values that do not implement
 * IComparable compare as equal, and all other values use CompareTo, negated for descending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace QUANOVAN.Soldario.Util.ComponentModel
{
    public class PropComparer<TObject> : IComparer<TObject>
    {
        private readonly PropertyDescriptor mProp;
        private readonly ListSortDirection mDirection;
        public PropComparer(PropertyDescriptor pProp, ListSortDirection pDirection)
        {
            mProp = pProp;
            mDirection = pDirection;
        }
        public int Compare(TObject obj1, TObject obj2)
        {
            var val1 = mProp.GetValue(obj1);
            var val2 = mProp.GetValue(obj2);

            if (val1 == null)
            {
                // value1 is null, then value2 is greater or they
                // are equal.
                if (val2 != null)
                {
                    return !mDirection.Equals(ListSortDirection.Descending) ? -1 : 1;
                }
                else
                {
                    return 0;
                }
            }
            if (val2 == null)
            {
                // value1 is not null, but value2 is, so value
                // 1 is greater.
                return !mDirection.Equals(ListSortDirection.Descending) ? 1 : -1;
            }
            // Only the first value must be IComparable; the second value is passed to its
            // CompareTo as it is.
            var comparable = val1 as IComparable;
            if (comparable == null)
            {
                return 0;
            }
            int result;
            if (mDirection == ListSortDirection.Ascending)
            {
                result = comparable.CompareTo(val2);
            }
            else
            {
                // Example: 5 against 7 gives a negative CompareTo, which is negated to a positive
                // result, so 7 comes first when descending.
                result = -comparable.CompareTo(val2);
            }
            return result;
        }
    }
}
