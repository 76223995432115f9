/*
 * Identifies a point by its channel, unit and point parts with no kind; Fns.QueryTIT and QueryTII
 * use it to fill a TAdrTm. Its text form is "1:2:3", which TryParse reads back. A negative Part1
 * marks a null id: all null ids are equal and share one hash, while other ids order and compare by
 * Part1, Part2 and then Part3. GetDiff uses that equality and order to split two lists.
 */
using System;
using System.Collections.Generic;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public struct ShortTagId : IComparable
    {
        #region Fields

        private int mPart1;
        private int mPart2;
        private int mPart3;

        #endregion

        #region Fns

        public static ShortTagId Null
        {
            get { return new ShortTagId(-1, -1, -1); }
        }

        /// <summary>
        /// Ignores the success flag, so a wrong field count gives Null.
        /// </summary>
        public static ShortTagId Parse(string pContent)
        {
            ShortTagId tma;
            ShortTagId.TryParse(pContent, out tma);
            return tma;
        }

        /// <summary>
        /// Needs exactly three fields after splitting on comma, space and colon. Negative numbers
        /// pass, so "-1:0:0" gives a null id. A null string or a non-numeric field throws instead
        /// of returning false.
        /// </summary>
        public static bool TryParse(string pContent, out ShortTagId pTagId)
		{
			string[] nums = pContent.Trim().Split(new char[] { ',', ' ', ':' });

			if (nums.Length.Equals(3))
			{
				pTagId = new ShortTagId(Convert.ToInt32(nums[0]), Convert.ToInt32(nums[1]), Convert.ToInt32(nums[2]));
				return true;
			}
			else
			{
				pTagId = Null;
				return false;
			}
        }

        /// <summary>
        /// Returns, sorted, the distinct items of each array that are missing from the other.
        /// Example: {1:1:1, 1:1:2, 1:1:2} against {1:1:1, 2:0:0} yields {1:1:2} and {2:0:0}.
        /// Membership goes through Equals, so any null id in one array matches any null id in the
        /// other. Each check scans a list, so the cost grows with the product of the lengths.
        /// </summary>
        public static void GetDiff(ShortTagId[] pArr1, ShortTagId[] pArr2, out ShortTagId[] pArr1Uniq, out ShortTagId[] pArr2Uniq)
        {
            List<ShortTagId> list1 = new List<ShortTagId>(pArr1);
            List<ShortTagId> list2 = new List<ShortTagId>(pArr2);
            List<ShortTagId> uniq1 = new List<ShortTagId>();
            List<ShortTagId> uniq2 = new List<ShortTagId>();
            for (int i = 0; i < pArr1.Length; i++)
            {
                ShortTagId tagId = pArr1[i];
                // The second test keeps a repeated id from being added twice.
                if (!list2.Exists((ShortTagId match) => match.Equals(tagId)) && !uniq1.Exists((ShortTagId match) => match.Equals(tagId)))
                {
                    uniq1.Add(tagId);
                }
            }
            for (int j = 0; j < pArr2.Length; j++)
            {
                ShortTagId tagId = pArr2[j];
                if (!list1.Exists((ShortTagId match) => match.Equals(tagId)) && !uniq2.Exists((ShortTagId match) => match.Equals(tagId)))
                {
                    uniq2.Add(tagId);
                }
            }
            uniq1.Sort();
            uniq2.Sort();
            pArr1Uniq = uniq1.ToArray();
            pArr2Uniq = uniq2.ToArray();
        }
        #endregion

        #region Constructor

        public ShortTagId(int pPart1, int pPart2, int pPart3)
        {
            this = default(ShortTagId);
            this.mPart1 = pPart1;
            this.mPart2 = pPart2;
            this.mPart3 = pPart3;
        }

        #endregion

        #region Properties

        public int Part1
        {
            get
            {
                return this.mPart1;
            }
            set
            {
                this.mPart1 = value;
            }
        }

        public int Part2
        {
            get
            {
                return this.mPart2;
            }
            set
            {
                this.mPart2 = value;
            }
        }

        public int Part3
        {
            get
            {
                return this.mPart3;
            }
            set
            {
                this.mPart3 = value;
            }
        }

        #endregion

        #region Methods

        public bool IsNull()
        {
            return this.mPart1 < 0;
        }

        public override string ToString()
        {
            return string.Concat(new object[]{this.mPart1, ":", this.mPart2, ":", this.mPart3 });
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// The argument must be a boxed ShortTagId; any other object, or null, makes the cast
        /// throw.
        /// </summary>
        public int CompareTo(object pOther)
        {
            ShortTagId tagId = (ShortTagId)pOther;
            int ret = this.Part1.CompareTo(tagId.Part1);
            if (ret != 0)
            {
                return ret;
            }
            ret = this.Part2.CompareTo(tagId.Part2);
            if (ret != 0)
            {
                return ret;
            }
            ret = this.Part3.CompareTo(tagId.Part3);
            return ret;
        }

        #endregion

        #region Object Methods

        /// <summary>
        /// Null ids equal only other null ids, whatever their other parts.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ShortTagId)
            {
                ShortTagId tagId = (ShortTagId)obj;
                if (tagId.IsNull())
                {
                    return this.IsNull();
                }
                if (this.IsNull())
                {
                    return false;
                }
                return this.CompareTo(tagId).Equals(0);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// All null ids share one hash, as Equals takes them as equal; others hash all their fields.
        /// </summary>
        public override int GetHashCode()
        {
            return this.IsNull() ? -1 : base.GetHashCode();
        }

        #endregion

    }
}
