using System;
using System.Collections.Generic;
using QUANOVAN.Soldario.TmsClient.Wraps;
using QUANOVAN.Soldario.Util;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public static  class Fns
    {
        public static string GetShortName(TagType tagType)
        {
            switch (tagType)
            {
                case TagType.TS: return "#TC";
                case TagType.TIT: return "#TT";
                case TagType.TII: return "#TI";

                // Undefined or any other value gives an empty prefix, not an exception.
                default: return string.Empty;
            }
        }

        public static string GetTagName(int cid, FullTagId pTagId)
        {
            return Fns.GetTagName(cid, pTagId.TagType, pTagId.Part1, pTagId.Part2, pTagId.Part3);
        }

        /// <summary>
        /// Parts are cast to short, so values above 32767 wrap before reaching the native call.
        /// Undefined returns null.
        /// </summary>
        public static string GetTagName(int cid, TagType tagType, int part1, int part2, int part3)
        {
            switch (tagType)
            {
                // The type codes 32768, 32769 and 32770 match TM_STATUS, TM_ANALOG and TM_ACCUM in
                // TmObjectType.
                case TagType.TS: return Tmconn.GetObjectName(cid, 32768, (short)part1, (short)part2, (short)part3);
                case TagType.TIT: return Tmconn.GetObjectName(cid, 32769, (short)part1, (short)part2, (short)part3);
                case TagType.TII: return Tmconn.GetObjectName(cid, 32770, (short)part1, (short)part2, (short)part3);
                
                default: return null;
            }
        }

        public static string TryGetTagName(int cid, FullTagId pTagId)
        {
            return Fns.TryGetTagName(cid, pTagId.TagType, pTagId.Part1, pTagId.Part2, pTagId.Part3);
        }

        /// <summary>
        /// Same as GetTagName but goes through TryGetObjectName; an unknown tag type returns null.
        /// </summary>
        public static string TryGetTagName(int cid, TagType tagType, int part1, int part2, int part3)
        {
            switch (tagType)
            {
                case TagType.TS: return Tmconn.TryGetObjectName(cid, 32768, (short)part1, (short)part2, (short)part3);
                case TagType.TIT: return Tmconn.TryGetObjectName(cid, 32769, (short)part1, (short)part2, (short)part3);
                case TagType.TII: return Tmconn.TryGetObjectName(cid, 32770, (short)part1, (short)part2, (short)part3);

                default: return null;
            }
        }

        public static string GetChName(int cid, int part1)
        {
            // 36864 is TM_CHANNEL; the unit and point parts are zero for a channel name.
            return Tmconn.GetObjectName(cid, 36864, (short)part1, 0, 0);
        }

        public static string GetRtuName(int cid, int part1, int part2)
        {
            // 36865 is TM_RTU; the point part is zero for a unit name.
            return Tmconn.GetObjectName(cid, 36865, (short)part1, (short)part2, 0);
        }

        /// <summary>
        /// Returns null rather than an empty array when the server lists no tags.
        /// </summary>
        public static void GetTagIds(int cid, out FullTagId[] pIds)
        {
            List<FullTagId> list;
            GetTagIds(cid, out list);
            if (list != null && list.Count > 0)
            {
                pIds = list.ToArray();
                return;
            }
            pIds = null;
        }

        /// <summary>
        /// Flattens the channel, unit and kind tree into one list; pList stays null when the tree
        /// is missing or holds no points.
        /// </summary>
        public static void GetTagIds(int cid, out List<FullTagId> pList)
        {
            pList = null;
            Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> tagTree = Fns.GetTagTree(cid);
            if (tagTree == null)
            {
                return;
            }
            List<FullTagId> list = new List<FullTagId>();
            foreach (KeyValuePair<int, Dictionary<int, Dictionary<TagType, List<int>>>> current in tagTree)
            {
                foreach (KeyValuePair<int, Dictionary<TagType, List<int>>> current2 in current.Value)
                {
                    foreach (KeyValuePair<TagType, List<int>> current3 in current2.Value)
                    {
                        foreach (int current4 in current3.Value)
                        {
                            // The order follows dictionary enumeration, so callers should sort if
                            // they need a stable order.
                            list.Add(new FullTagId(current3.Key, current.Key, current2.Key, current4));
                        }
                    }
                }
            }
            if (list.Count > 0)
            {
                pList = list;
            }
        }

        /// <summary>
        /// One marshal buffer of 510 is shared by every enumeration call and freed when the tree is
        /// built.
        /// </summary>
        public static Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> GetTagTree(int cid)
        {
            Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> result;
            using (MarshalHelper marshalHelper = new MarshalHelper(510))
            {
                result = Fns.GetTagTree(marshalHelper, cid);
            }
            return result;
        }

        /// <summary>
        /// Builds channel, then unit, then kind, then point number. Channels and units are kept
        /// even when they have no points.
        /// </summary>
        private static Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> GetTagTree(MarshalHelper pHelper, int cid)
        {
            Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> dictionary = new Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>>();
            short[] array;
            // The same array variable is reused for the point lists below; the channel list is
            // copied into array2 first so the outer loop is not disturbed.
            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_CHANNEL, out array, 0, 0, 0);
            if (array != null)
            {
                short[] array2 = array;
                for (int i = 0; i < array2.Length; i++)
                {
                    int num = (int)array2[i];
                    Dictionary<int, Dictionary<TagType, List<int>>> dictionary2 = new Dictionary<int, Dictionary<TagType, List<int>>>();
                    short[] array3;
                    // The trailing 1 here and in the point calls is a flag passed as is to the
                    // native enumeration.
                    Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_RTU, out array3, (short)num, 1, 0);
                    if (array3 != null)
                    {
                        short[] array4 = array3;
                        for (int j = 0; j < array4.Length; j++)
                        {
                            int num2 = (int)array4[j];
                            Dictionary<TagType, List<int>> dictionary3 = new Dictionary<TagType, List<int>>();
                            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_STATUS, out array, (short)num, (short)num2, 1);
                            if (array != null)
                            {
                                List<int> list = new List<int>();
                                short[] array5 = array;
                                for (int k = 0; k < array5.Length; k++)
                                {
                                    int item = (int)array5[k];
                                    list.Add(item);
                                }
                                // A kind is added only when the server returns a list for it, so a
                                // missing key means no points of that kind.
                                dictionary3.Add(TagType.TS, list);
                            }
                            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_ANALOG, out array, (short)num, (short)num2, 1);
                            if (array != null)
                            {
                                List<int> list2 = new List<int>();
                                short[] array6 = array;
                                for (int l = 0; l < array6.Length; l++)
                                {
                                    int item2 = (int)array6[l];
                                    list2.Add(item2);
                                }
                                dictionary3.Add(TagType.TIT, list2);
                            }
                            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_ACCUM, out array, (short)num, (short)num2, 1);
                            if (array != null)
                            {
                                List<int> list3 = new List<int>();
                                short[] array7 = array;
                                for (int m = 0; m < array7.Length; m++)
                                {
                                    int item3 = (int)array7[m];
                                    list3.Add(item3);
                                }
                                dictionary3.Add(TagType.TII, list3);
                            }
                            dictionary2.Add(num2, dictionary3);
                        }
                    }
                    dictionary.Add(num, dictionary2);
                }
            }
            // An empty tree is reported as null, which GetTagIds treats as no tags.
            if (dictionary.Count == 0)
            {
                return null;
            }
            return dictionary;
        }

        /// <summary>
        /// Returns the unit of the current analog value, or null when the point has no data.
        /// </summary>
        public static string GetTitMeasure(int cid, ShortTagId tagId)
        {
            string result;
            double num;
            if (Fns.QueryTIT(cid, tagId, default(DateTime?), out num, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// A null dt asks for the current value by passing time 0. Otherwise the time is converted
        /// to Unix ticks. Returns false when the flags equal NODATA; the value and unit are still
        /// filled in.
        /// </summary>
        public static bool QueryTIT(int cid, ShortTagId tagId, DateTime? dt, out double tagValue, out string measure)
        {
            tagValue = 0.0;
            measure = null;
            uint ut;
            if (dt.HasValue)
            {
                UnixDateTime unixDateTime = UnixDateTime.ToUnixDateTime(dt.Value);
                ut = unixDateTime.TotalTicks;
            }
            else
            {
                ut = 0u;
            }
            TAdrTm[] array = new TAdrTm[1];
            array[0].Ch = (short)tagId.Part1;
            array[0].RTU = (short)tagId.Part2;
            array[0].Point = (short)tagId.Part3;
            TAnalogPoint[] array2 = TAnalogPoint.CreateArray(1);
            // Reset before the call so a point the server does not fill still reads as its reset
            // state.
            TAnalogPoint.Reset(array2);
            Tmconn.tmcAnalogByList(cid, 1, array, array2, ut, 0);
            TAnalogPoint tAnalogPoint = array2[0];
            tagValue = (double)tAnalogPoint.asFloat;
            measure = tAnalogPoint.GetUnit();
            return (TagFlags)tAnalogPoint.Flags != TagFlags.NODATA;
        }

        /// <summary>
        /// Returns the unit of the current counter value, or null when the point has no data.
        /// </summary>
        public static string GetTiiMeasure(int cid, ShortTagId tagId)
        {
            string result;
            double num;
            if (Fns.QueryTII(cid, tagId, default(DateTime?), out num, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Counter variant of QueryTIT with the same time and NODATA rules.
        /// </summary>
        public static bool QueryTII(int cid, ShortTagId tagId, DateTime? dt, out double tagValue, out string measure)
        {
            tagValue = 0.0;
            measure = null;
            uint ut;
            if (dt.HasValue)
            {
                UnixDateTime unixDateTime = UnixDateTime.ToUnixDateTime(dt.Value);
                ut = unixDateTime.TotalTicks;
            }
            else
            {
                ut = 0u;
            }
            TAdrTm[] array = new TAdrTm[1];
            array[0].Ch = (short)tagId.Part1;
            array[0].RTU = (short)tagId.Part2;
            array[0].Point = (short)tagId.Part3;
            TAccumPoint[] array2 = TAccumPoint.CreateArray(1);
            TAccumPoint.Reset(array2);
            Tmconn.tmcAccumByList(cid, 1, array, array2, ut);
            TAccumPoint tAccumPoint = array2[0];
            tagValue = tAccumPoint.Value;
            measure = tAccumPoint.GetUnit();
            return (TagFlags)tAccumPoint.Flags != TagFlags.NODATA;
        }
    }
}
