/*
 * Turns tag addresses into object names, tag lists and point values through the native Tmconn
 * calls. Name lookups map a TagType to a TmObjectType and narrow each part to short. GetTagTree
 * enumerates channels, then each channel's units, then each unit's status, analog and accumulator
 * points into a nested dictionary, and GetTagIds flattens that tree into FullTagId values.
 * QueryTIT and QueryTII read one analog or accumulator point, either at a given time or with time
 * zero, and report whether it carried data; GetTitMeasure and GetTiiMeasure keep only the unit. No
 * state is kept between calls, and the public GetTagTree owns the MarshalHelper for one whole
 * enumeration.
 */
using System;
using System.Collections.Generic;
using QUANOVAN.Soldario.TmsClient.Wraps;
using QUANOVAN.Soldario.Util;

namespace QUANOVAN.Soldario.TmsClient.HiLevel
{
    public static  class Fns
    {
        /// <summary>
        /// Gives the same prefixes that FullTagId.ToStringCore writes, so "#TC", "#TT" and "#TI"
        /// mark the kinds that GetTagName maps to status, analog and accumulator objects; Undefined
        /// and Any get an empty string.
        /// </summary>
        public static string GetShortName(TagType tagType)
        {
            switch (tagType)
            {
                case TagType.TS: return "#TC";
                case TagType.TIT: return "#TT";
                case TagType.TII: return "#TI";

                default: return string.Empty;
            }
        }

        /// <summary>
        /// Unpacks the id and defers to the part-wise overload, so both overloads give the same
        /// name for the same tag.
        /// </summary>
        public static string GetTagName(int cid, FullTagId pTagId)
        {
            return Fns.GetTagName(cid, pTagId.TagType, pTagId.Part1, pTagId.Part2, pTagId.Part3);
        }

        /// <summary>
        /// Each tag kind picks its TmObjectType and the three parts are narrowed to short;
        /// Undefined, Any and any other value return null without a native call.
        /// </summary>
        public static string GetTagName(int cid, TagType tagType, int part1, int part2, int part3)
        {
            switch (tagType)
            {
                case TagType.TS: return Tmconn.GetObjectName(cid, (ushort)TmObjectType.TM_STATUS, (short)part1, (short)part2, (short)part3);
                case TagType.TIT: return Tmconn.GetObjectName(cid, (ushort)TmObjectType.TM_ANALOG, (short)part1, (short)part2, (short)part3);
                case TagType.TII: return Tmconn.GetObjectName(cid, (ushort)TmObjectType.TM_ACCUM, (short)part1, (short)part2, (short)part3);
                
                default: return null;
            }
        }

        public static string TryGetTagName(int cid, FullTagId pTagId)
        {
            return Fns.TryGetTagName(cid, pTagId.TagType, pTagId.Part1, pTagId.Part2, pTagId.Part3);
        }

        /// <summary>
        /// Uses the same mapping as GetTagName but goes through Tmconn.TryGetObjectName; kinds
        /// outside the three known ones also return null here.
        /// </summary>
        public static string TryGetTagName(int cid, TagType tagType, int part1, int part2, int part3)
        {
            switch (tagType)
            {
                case TagType.TS: return Tmconn.TryGetObjectName(cid, (ushort)TmObjectType.TM_STATUS, (short)part1, (short)part2, (short)part3);
                case TagType.TIT: return Tmconn.TryGetObjectName(cid, (ushort)TmObjectType.TM_ANALOG, (short)part1, (short)part2, (short)part3);
                case TagType.TII: return Tmconn.TryGetObjectName(cid, (ushort)TmObjectType.TM_ACCUM, (short)part1, (short)part2, (short)part3);

                default: return null;
            }
        }

        public static string GetChName(int cid, int part1)
        {
            // The unit and point parts are zero for a channel name.
            return Tmconn.GetObjectName(cid, (ushort)TmObjectType.TM_CHANNEL, (short)part1, 0, 0);
        }

        public static string GetRtuName(int cid, int part1, int part2)
        {
            // The point part is zero for a unit name.
            return Tmconn.GetObjectName(cid, (ushort)TmObjectType.TM_RTU, (short)part1, (short)part2, 0);
        }

        /// <summary>
        /// Returns an array copy of the flattened list, or null when the connection yields no tag
        /// points, so callers never receive an empty array.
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
        /// Walks the tree depth-first and makes one FullTagId per point, with channel, unit and
        /// point as Part1 to Part3. Channels and units without points add nothing, and the result
        /// stays null rather than empty when no point is found, which matches the array overload.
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
            foreach (KeyValuePair<int, Dictionary<int, Dictionary<TagType, List<int>>>> channel in tagTree)
            {
                foreach (KeyValuePair<int, Dictionary<TagType, List<int>>> rtu in channel.Value)
                {
                    foreach (KeyValuePair<TagType, List<int>> kind in rtu.Value)
                    {
                        foreach (int point in kind.Value)
                        {
                            // For example, channel 2, unit 5 and analog point 17 become
                            // FullTagId(TIT, 2, 5, 17).
                            list.Add(new FullTagId(kind.Key, channel.Key, rtu.Key, point));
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
        /// One MarshalHelper is created for the whole walk and disposed after it, whether the walk
        /// returns or throws; the private overload passes it to every EnumTags call.
        /// </summary>
        public static Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> GetTagTree(int cid)
        {
            using (MarshalHelper marshalHelper = new MarshalHelper(510))
            {
                return Fns.GetTagTree(marshalHelper, cid);
            }
        }

        /// <summary>
        /// Returns null when no channel is found. Otherwise every enumerated channel gets an entry
        /// even with no units, and every unit gets an entry even with no point kinds.
        /// </summary>
        private static Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> GetTagTree(MarshalHelper pHelper, int cid)
        {
            Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>> tree = new Dictionary<int, Dictionary<int, Dictionary<TagType, List<int>>>>();
            short[] channels;
            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_CHANNEL, out channels, 0, 0, 0);
            if (channels != null)
            {
                for (int i = 0; i < channels.Length; i++)
                {
                    short channel = channels[i];
                    Dictionary<int, Dictionary<TagType, List<int>>> rtuTree = new Dictionary<int, Dictionary<TagType, List<int>>>();
                    short[] rtus;
                    Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_RTU, out rtus, channel, 1, 0);
                    if (rtus != null)
                    {
                        for (int j = 0; j < rtus.Length; j++)
                        {
                            short rtu = rtus[j];
                            Dictionary<TagType, List<int>> pointsByKind = new Dictionary<TagType, List<int>>();
                            short[] points;
                            // The same points variable serves all three kinds. Each EnumTags call
                            // assigns it again through out, so a kind with no points leaves it
                            // null and its key is not added.
                            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_STATUS, out points, channel, rtu, 1);
                            if (points != null)
                            {
                                List<int> statusPoints = new List<int>();
                                for (int k = 0; k < points.Length; k++)
                                {
                                    statusPoints.Add(points[k]);
                                }
                                pointsByKind.Add(TagType.TS, statusPoints);
                            }
                            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_ANALOG, out points, channel, rtu, 1);
                            if (points != null)
                            {
                                List<int> analogPoints = new List<int>();
                                for (int l = 0; l < points.Length; l++)
                                {
                                    analogPoints.Add(points[l]);
                                }
                                pointsByKind.Add(TagType.TIT, analogPoints);
                            }
                            Tmconn.EnumTags(pHelper, cid, TmObjectType.TM_ACCUM, out points, channel, rtu, 1);
                            if (points != null)
                            {
                                List<int> accumPoints = new List<int>();
                                for (int m = 0; m < points.Length; m++)
                                {
                                    accumPoints.Add(points[m]);
                                }
                                pointsByKind.Add(TagType.TII, accumPoints);
                            }
                            // A repeated unit number within one channel would make Add throw
                            // ArgumentException; the same holds for channel numbers at tree.Add
                            // below.
                            rtuTree.Add(rtu, pointsByKind);
                        }
                    }
                    tree.Add(channel, rtuTree);
                }
            }
            // An empty tree becomes null, so callers need to test only for null.
            if (tree.Count == 0)
            {
                return null;
            }
            return tree;
        }

        /// <summary>
        /// Reads the analog point with time zero and discards the value; returns null when the
        /// point reports no data.
        /// </summary>
        public static string GetTitMeasure(int cid, ShortTagId tagId)
        {
            string result;
            double value;
            if (Fns.QueryTIT(cid, tagId, null, out value, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Converts dt to Unix ticks, or passes zero when dt is null, and asks for one analog point
        /// at the address in tagId. The out values are filled even when the result is false.
        /// </summary>
        public static bool QueryTIT(int cid, ShortTagId tagId, DateTime? dt, out double tagValue, out string measure)
        {
            tagValue = 0.0;
            measure = null;
            uint ut;
            if (dt.HasValue)
            {
                ut = UnixDateTime.ToUnixDateTime(dt.Value).TotalTicks;
            }
            else
            {
                ut = 0u;
            }
            // A one-element address list, with each part narrowed to short.
            TAdrTm[] addrs = new TAdrTm[1];
            addrs[0].Ch = (short)tagId.Part1;
            addrs[0].RTU = (short)tagId.Part2;
            addrs[0].Point = (short)tagId.Part3;
            TAnalogPoint[] points = TAnalogPoint.CreateArray(1);
            // The single result slot is reset before tmcAnalogByList writes it. The call's return
            // value is not used, so the returned flags alone decide the outcome.
            TAnalogPoint.Reset(points);
            Tmconn.tmcAnalogByList(cid, 1, addrs, points, ut, 0);
            TAnalogPoint point = points[0];
            tagValue = point.asFloat;
            measure = point.GetUnit();
            // Only a Flags value equal to NODATA (-1, every bit set) counts as missing; any other
            // combination, including the unreliable flags, returns true.
            return (TagFlags)point.Flags != TagFlags.NODATA;
        }

        /// <summary>
        /// Works like GetTitMeasure, but for an accumulator point.
        /// </summary>
        public static string GetTiiMeasure(int cid, ShortTagId tagId)
        {
            string result;
            double value;
            if (Fns.QueryTII(cid, tagId, null, out value, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Mirrors QueryTIT but reads an accumulator point through tmcAccumByList and takes its
        /// Value instead of asFloat.
        /// </summary>
        public static bool QueryTII(int cid, ShortTagId tagId, DateTime? dt, out double tagValue, out string measure)
        {
            tagValue = 0.0;
            measure = null;
            uint ut;
            if (dt.HasValue)
            {
                ut = UnixDateTime.ToUnixDateTime(dt.Value).TotalTicks;
            }
            else
            {
                ut = 0u;
            }
            TAdrTm[] addrs = new TAdrTm[1];
            addrs[0].Ch = (short)tagId.Part1;
            addrs[0].RTU = (short)tagId.Part2;
            addrs[0].Point = (short)tagId.Part3;
            TAccumPoint[] points = TAccumPoint.CreateArray(1);
            TAccumPoint.Reset(points);
            Tmconn.tmcAccumByList(cid, 1, addrs, points, ut);
            TAccumPoint point = points[0];
            tagValue = point.Value;
            measure = point.GetUnit();
            return (TagFlags)point.Flags != TagFlags.NODATA;
        }
    }
}
