/*
 * Identifies one tag by its kind plus channel, unit and point parts, and converts it to and from
 * text. ToStringCore writes a prefix form such as "#TC:1:2:3", which TryParse reads back; the
 * coerced TryParse instead takes the kind from the caller and reads only the numbers. Two
 * sentinels coexist: IsNull is true when Part1 is negative, as for Null, and IsEmpty is also true
 * when Part2 or Part3 is zero, as for a default value. Equality and hashing treat all null ids as
 * one value, and other ids compare by kind and then by each part in order.
 */
using System;
using System.Collections.Generic;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public struct FullTagId : IComparable
    {
        #region Fields

        private TagType mTagType;
        private int mPart1;
        private int mPart2;
        private int mPart3;
        
        #endregion

        #region Fns

        /// <summary>
        /// Returns a fresh null id each time. Its TagType is TS, but Equals ignores the kind once
        /// Part1 is negative.
        /// </summary>
        public static FullTagId Null
        {
            get { return new FullTagId(TagType.TS, -1, -1, -1); }
        }

        /// <summary>
        /// Any two empty ids count as equal, whatever their kinds or parts, so this is looser than
        /// the instance Equals. For example, Null and a default value are equal here but not
        /// through v1.Equals(v2).
        /// </summary>
        public static bool Equals(FullTagId v1, FullTagId v2)
        {
            if (v1.IsEmpty())
            {
                return v2.IsEmpty();
            }
            return v1.Equals(v2);
        }

        /// <summary>
        /// Ignores the success flag. On failure the result is the default value, with kind
        /// Undefined and all parts zero, which IsEmpty reports.
        /// </summary>
        public static FullTagId Parse(string pContent)
        {
            FullTagId tma;
            FullTagId.TryParse(pContent, out tma);
            return tma;
        }

        /// <summary>
        /// After trimming, the text is split on colon, comma and space and must give three fields,
        /// or four when the prefix stands apart. Example: "#TC:1:2:3" splits into "#TC", "1", "2"
        /// and "3"; the first two join to "#TC1", the '#' is dropped, "TC" selects TS, and 1, 2 and
        /// 3 become the parts. ToUpper makes the prefix match case-insensitive.
        /// </summary>
        public static bool TryParse(string text, out FullTagId tma)
        {
            tma = new FullTagId();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            else
            {
                // Each separator splits on its own, so "#TC1, 2, 3" yields empty fields, five in
                // all, and fails the count check.
                string[] fields = text.Trim().Split(new char[] { ':', ',', ' ' });
                if (fields.Length.Equals(4))
                {
                    fields = new string[] { fields[0] + fields[1], fields[2], fields[3] };
                }
                if (fields.Length != 3)
                {
                    return false;
                }
                else
                {
                    try
                    {
                        string first = fields[0].ToUpper();
                        // An empty first field throws here, and the catch turns that into false.
                        if (first[0] == '#')
                        {
                            first = first.Remove(0, 1);
                        }

                        if (first.Length < 2)
                        {
                            return false;
                        }
                        if (first[0] != 'T')
                        {
                            return false;
                        }
                        TagType tagType;
                        switch (first[1])
                        {
                            case 'C': tagType = TagType.TS; break;
                            case 'T': tagType = TagType.TIT; break;
                            case 'I': tagType = TagType.TII; break;
                            default: return false;
                        }
                        first = first.Remove(0, 2);

                        // UInt16.Parse rejects negative numbers, numbers above 65535 and any text
                        // left after the two kind letters, so a parsed id is never null; each such
                        // error lands in the catch.
                        tma = new FullTagId(tagType, UInt16.Parse(first), UInt16.Parse(fields[1]), UInt16.Parse(fields[2]));
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the kind from coerceType and ignores any kind letters in the text; Undefined falls
        /// back to the prefix parser. With ignoreLeadingTrash set, the text is cut at its first
        /// digit, so "#TT5:6:7" becomes "5:6:7".
        /// </summary>
        public static bool TryParse(TagType coerceType, string text, out FullTagId tma, bool ignoreLeadingTrash = true)
        {
            if (coerceType == TagType.Undefined)
            {
                return TryParse(text, out tma);
            }
            if (ignoreLeadingTrash && text != null)
            {
                int ix = text.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                if (ix != -1)
                {
                    text = text.Substring(ix);
                }
            }
            tma = new FullTagId();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            else
            {
                string[] fields = text.Trim().Split(new char[] { ':', ',', ' ' });
                if (fields.Length.Equals(4))
                {
                    // Here the first of four fields is dropped instead of joined, so with a
                    // separate prefix such as "#TT 5:6:7" only the numbers are kept.
                    fields = new string[] { fields[1], fields[2], fields[3] };
                }
                if (fields.Length != 3)
                {
                    return false;
                }
                else
                {
                    try
                    {
                        string first = fields[0];
                        // This is reached only when leading text was kept or held no digit. A
                        // leading '#' is taken to start a three-character prefix, so "#TT5" leaves
                        // "5".
                        if (first.StartsWith("#"))
                        {
                            first = first.Remove(0, 3);
                        }
                        tma = new FullTagId(coerceType, UInt16.Parse(first), UInt16.Parse(fields[1]), UInt16.Parse(fields[2]));
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
        #endregion

        #region Constructor

        public FullTagId(TagType pTagType, int pPart1, int pPart2, int pPart3)
        {
            this = default(FullTagId);
            this.mTagType = pTagType;
            this.mPart1 = pPart1;
            this.mPart2 = pPart2;
            this.mPart3 = pPart3;
        }

        #endregion

        #region Properties

        public TagType TagType
        {
            get
            {
                return this.mTagType;
            }
            set
            {
                this.mTagType = value;
            }
        }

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

        public bool IsEmpty()
        {
            return this.mPart1 < 0 || this.mPart2 == 0 || this.mPart3 == 0;
        }

        public override string ToString()
        {
            return this.ToStringCore();
        }

        /// <summary>
        /// With asIs set, it writes the enum name and the raw parts, as in "TIT:1:2:3", even for
        /// empty ids. Otherwise an empty id gives an empty string, and Undefined or Any gets no
        /// prefix, as in ":1:2:3", which the prefix TryParse rejects.
        /// </summary>
        public string ToStringCore(bool asIs = false)
        {
            if (asIs)
            {
                return string.Format("{0}:{1}:{2}:{3}", this.TagType, this.mPart1, this.mPart2, this.mPart3);
            }

            if (this.mPart1 < 0)
            {
                return String.Empty;
            }
            if (this.mPart2 == 0)
            {
                return String.Empty;
            }
            if (this.mPart3 == 0)
            {
                return String.Empty;
            }
            string prefix = string.Empty;
            switch (this.mTagType)
            {
                case TagType.TS: prefix = "#TC"; break;
                case TagType.TIT: prefix = "#TT"; break;
                case TagType.TII: prefix = "#TI"; break;
            }

            return string.Format("{0}:{1}:{2}:{3}", prefix, this.mPart1, this.mPart2, this.mPart3);
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by kind, then by Part1, Part2 and Part3. The argument must be a boxed FullTagId;
        /// any other object, or null, makes the cast throw.
        /// </summary>
        public int CompareTo(object pOther)
        {
            FullTagId other = (FullTagId)pOther;
            int ret = this.mTagType.CompareTo(other.TagType);
            if (ret != 0)
            {
                return ret;
            }
            ret = this.Part1.CompareTo(other.Part1);
            if (ret != 0)
            {
                return ret;
            }
            ret = this.Part2.CompareTo(other.Part2);
            if (ret != 0)
            {
                return ret;
            }
            ret = this.Part3.CompareTo(other.Part3);
            return ret;
        }

        #endregion

        #region Object Methods

        /// <summary>
        /// Two null ids are equal even when their kinds or other parts differ, and a null id never
        /// equals a non-null one. Otherwise all four fields must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is FullTagId)
            {
                FullTagId tagId = (FullTagId)obj;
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
        /// All null ids share one hash, as Equals takes them as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return this.IsNull() ? -1 : base.GetHashCode();
        }

        #endregion

    }
}
