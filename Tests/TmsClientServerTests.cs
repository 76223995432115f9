/*
 * Exercises the TMS client against a stub server that lives in a temporary folder tree.
 * TmsStubRoot builds that tree, points the TMS_STUB_ROOT environment variable at it and opens a
 * connection. Each test then reads names, trees, values and records back through Fns and the query
 * helpers, using the connection's Cid. Each objects line gives a tag type and a ch:rtu:point
 * address, then a value, a unit for measurements, flags and a name, with '-' as the value where
 * the point has no data. The stub is used in a using block, so Dispose closes the connection and
 * then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUANOVAN.Soldario.TmsClient.HiLevel;
using QUANOVAN.Soldario.TmsClient.Misc;
using QUANOVAN.Soldario.TmsClient.Wraps;
using QUANOVAN.Soldario.Util;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>A temporary TMS_STUB_ROOT with server localhost\TMS and its objects file.</summary>
    public sealed class TmsStubRoot : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps two stub roots from sharing an objects file.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "tms_stub_" + Guid.NewGuid().ToString("N"));
        public readonly TmsConnection Connection;

        /// <summary>
        /// An empty objects string still writes an empty objects.txt, and the tests below show that
        /// such a server answers with null trees and id lists.
        /// </summary>
        public TmsStubRoot(string objects = "")
        {
            Directory.CreateDirectory(ServerDir);
            File.WriteAllText(Path.Combine(ServerDir, "objects.txt"), objects);
            // The variable is set before EnsureConnected; an empty Server then resolves to the
            // localhost folder under this root, which the connection tests rely on.
            Environment.SetEnvironmentVariable("TMS_STUB_ROOT", Root);
            Connection = new TmsConnection { Server = "", Pipe = "TMS", User = "SECTIONS:U:test" };
            Connection.EnsureConnected();
        }

        public string Machine => Path.Combine(Root, "localhost");
        /// <summary>
        /// Root\localhost\TM_SERVER\TMS is the folder whose presence lets a connection to pipe TMS
        /// on the empty server succeed.
        /// </summary>
        public string ServerDir => Path.Combine(Machine, "TM_SERVER", "TMS");
        public int Cid => Connection.Cid;
        /// <summary>
        /// Handle asked from the native layer for the current Cid; the connection test only checks
        /// that it is non-zero.
        /// </summary>
        public uint Cfs => Tmconn.tmcGetCfsHandle(Connection.Cid);

        public void Dispose()
        {
            // The connection is closed before the folder tree is removed.
            Connection.Close();
            Directory.Delete(Root, true);
        }
    }

    public class TmsClientServerTests
    {
        /// <summary>
        /// Sample server with one channel name line and one RTU name line, three TS points, two TIT
        /// points and one TII point; 1:2:5 and 1:2:6 carry '-' and so have no data, and 1:2:4 has
        /// flags 0x2.
        /// </summary>
        const string Objects =
            "# test server\n" +
            "CH  1       Канал 1\n" +
            "RTU 1:2     КП 2\n" +
            "TS  1:2:3   1 0 Выключатель Q1\n" +
            "TS  1:2:5   - 0 Разъединитель\n" +
            "TIT 1:2:4   12.5 кВ 0x2 Напряжение\n" +
            "TIT 1:2:6   - кВ 0 Ток\n" +
            "TII 1:2:7   1500 кВт*ч 0 Счётчик\n" +
            "TS  2:1:1   0 0 Другой\n";

        [Fact]
        public void TagNamesComeFromTheObjectsFile()
        {
            using (var s = new TmsStubRoot(Objects))
            {
                // A name is found by tag type plus address, given either as four numbers or as a
                // FullTagId.
                Assert.Equal("Выключатель Q1", Fns.GetTagName(s.Cid, TagType.TS, 1, 2, 3));
                Assert.Equal("Напряжение", Fns.GetTagName(s.Cid, new FullTagId(TagType.TIT, 1, 2, 4)));
                Assert.Equal("Счётчик", Fns.TryGetTagName(s.Cid, TagType.TII, 1, 2, 7));
                Assert.Equal("Канал 1", Fns.GetChName(s.Cid, 1));
                Assert.Equal("КП 2", Fns.GetRtuName(s.Cid, 1, 2));
                // 1:2:3 exists only as a TS, so asking for it as a TIT gives null: the lookup
                // matches the type as well as the address.
                Assert.Null(Fns.TryGetTagName(s.Cid, TagType.TIT, 1, 2, 3));
                Assert.Null(Fns.TryGetTagName(s.Cid, TagType.TS, 9, 9, 9));
                // GetTagName throws where TryGetTagName returns null.
                Assert.Throws<GeneralException>(() => Fns.GetTagName(s.Cid, TagType.TS, 9, 9, 9));
                // the file is read on every query
                File.AppendAllText(Path.Combine(s.ServerDir, "objects.txt"), "TS 9:9:9 0 0 Новый\n");
                Assert.Equal("Новый", Fns.TryGetTagName(s.Cid, TagType.TS, 9, 9, 9));
            }
        }

        [Fact]
        public void TagTreeAndIdsListEveryPoint()
        {
            using (var s = new TmsStubRoot(Objects))
            {
                var tree = Fns.GetTagTree(s.Cid);
                // Channels sit at the top, RTUs under each channel, then the point numbers listed
                // per tag type.
                Assert.Equal(new[] { 1, 2 }, tree.Keys.OrderBy(k => k));
                Assert.Equal(new[] { 2 }, tree[1].Keys);
                Assert.Equal(new[] { 3, 5 }, tree[1][2][TagType.TS]);
                Assert.Equal(new[] { 4, 6 }, tree[1][2][TagType.TIT]);
                Assert.Equal(new[] { 7 }, tree[1][2][TagType.TII]);
                // Channel 2 RTU 1 has only a TS point, so no TIT key exists for it.
                Assert.False(tree[2][1].ContainsKey(TagType.TIT));
                FullTagId[] ids;
                Fns.GetTagIds(s.Cid, out ids);
                // Six ids: three TS, two TIT and one TII; the CH and RTU lines give names, not
                // points.
                Assert.Equal(6, ids.Length);
                Assert.Contains(new FullTagId(TagType.TII, 1, 2, 7), ids);
            }
            using (var s = new TmsStubRoot())
            {
                // With no points both calls give null rather than empty collections.
                Assert.Null(Fns.GetTagTree(s.Cid));
                FullTagId[] ids;
                Fns.GetTagIds(s.Cid, out ids);
                Assert.Null(ids);
            }
        }

        [Fact]
        public void TagTreeReadsMoreIdsThanOneBuffer()
        {
            // 600 TS points under 3:1 check that a long id list comes back complete and in order.
            var lines = Enumerable.Range(1, 600).Select(i => "TS 3:1:" + i + " 0 0 p" + i);
            using (var s = new TmsStubRoot(string.Join("\n", lines)))
            {
                Assert.Equal(Enumerable.Range(1, 600), Fns.GetTagTree(s.Cid)[3][1][TagType.TS]);
            }
        }

        [Fact]
        public void QueryTitTiiGiveValueUnitAndNoData()
        {
            using (var s = new TmsStubRoot(Objects))
            {
                double v;
                string unit;
                // A null time asks for the current value; the unit is the one written after the
                // value in the objects file.
                Assert.True(Fns.QueryTIT(s.Cid, new ShortTagId(1, 2, 4), null, out v, out unit));
                Assert.Equal(12.5, v);
                Assert.Equal("кВ", unit);
                Assert.True(Fns.QueryTII(s.Cid, new ShortTagId(1, 2, 7), null, out v, out unit));
                Assert.Equal(1500, v);
                Assert.Equal("кВт*ч", unit);
                Assert.Equal("кВ", Fns.GetTitMeasure(s.Cid, new ShortTagId(1, 2, 4)));
                // 1:2:6 has '-' as its value, so the query fails even though the point and its
                // name exist.
                Assert.False(Fns.QueryTIT(s.Cid, new ShortTagId(1, 2, 6), null, out v, out unit));
                Assert.False(Fns.QueryTIT(s.Cid, new ShortTagId(5, 5, 5), null, out v, out unit));
                // 1:2:4 is a TIT, so the TII query and GetTiiMeasure find nothing there.
                Assert.False(Fns.QueryTII(s.Cid, new ShortTagId(1, 2, 4), null, out v, out unit));
                Assert.Null(Fns.GetTiiMeasure(s.Cid, new ShortTagId(1, 2, 4)));
                // only current values are kept
                Assert.False(Fns.QueryTIT(s.Cid, new ShortTagId(1, 2, 4), DateTime.Now.AddHours(-1), out v, out unit));
            }
        }

        /// <summary>
        /// Drives a query helper through its whole cycle: Open must succeed, MoveNext is called
        /// until it returns false, Current must be null once the records are used up, and only then
        /// is Close called.
        /// </summary>
        static List<CommonPointEx<T>> ReadAll<T>(QueryValuesHelper<T> helper, int cid, params TAdrTm[] adr)
        {
            var res = new List<CommonPointEx<T>>();
            Assert.True(helper.Open(cid, 0, adr));
            while (helper.MoveNext())
            {
                res.Add(helper.Current);
            }
            Assert.Null(helper.Current);
            helper.Close();
            return res;
        }

        static TAdrTm Adr(short ch, short rtu, short point) => new TAdrTm { Ch = ch, RTU = rtu, Point = point };

        [Fact]
        public void QueryValuesHelpersEnumerateTheirRecords()
        {
            using (var s = new TmsStubRoot(Objects))
            {
                // One record comes back per requested address, in request order, including 7:7:7,
                // which is not in the file.
                var ts = ReadAll(new QueryStatusValuesHelper(), s.Cid, Adr(1, 2, 3), Adr(2, 1, 1), Adr(1, 2, 5), Adr(7, 7, 7));
                Assert.Equal(4, ts.Count);
                Assert.Equal("Выключатель Q1", ts[0].Common.name);
                Assert.Equal(1, ts[0].Ext.Status);
                Assert.Equal(0u, ts[0].Common.TM_Flags);
                Assert.Equal(32768, ts[0].Common.Type);
                Assert.Equal(new ushort[] { 2, 1, 1 }, new[] { ts[1].Common.Ch, ts[1].Common.RTU, ts[1].Common.Point });
                Assert.Equal(0, ts[1].Ext.Status);
                // A point with '-' and an unknown address both come back flagged NODATA; the
                // unknown one also has no name.
                Assert.Equal(TagFlags.NODATA, (TagFlags)ts[2].Common.TM_Flags);
                Assert.Null(ts[3].Common.name);
                Assert.Equal(TagFlags.NODATA, (TagFlags)ts[3].Common.TM_Flags);

                var tit = ReadAll(new QueryAnalogValuesHelper(), s.Cid, Adr(1, 2, 4), Adr(1, 2, 6));
                Assert.Equal(12.5f, tit[0].Ext.Value);
                Assert.Equal("кВ", tit[0].Ext.Unit);
                // The 0x2 written in the file arrives as TM_Flags 2.
                Assert.Equal(2u, tit[0].Common.TM_Flags);
                Assert.Equal("Ток", tit[1].Common.name);
                Assert.Equal(TagFlags.NODATA, (TagFlags)tit[1].Common.TM_Flags);

                var tii = ReadAll(new QueryAccumValuesHelper(), s.Cid, Adr(1, 2, 7));
                Assert.Equal(1500.0, tii.Single().Ext.Value);
                Assert.Equal("кВт*ч", tii.Single().Ext.Unit);
            }
        }

        [Fact]
        public void ConnectionNeedsTheServerFolder()
        {
            using (var s = new TmsStubRoot())
            {
                // Both handles are non-zero once the stub connection is open.
                Assert.NotEqual(0, s.Cid);
                Assert.NotEqual(0u, s.Cfs);
                // 'nowhere' has no folder under the root, and the localhost folder has no OTHER
                // pipe, so both connections throw and leave Cid at 0.
                foreach (var (location, name) in new[] { ("nowhere", "TMS"), ("", "OTHER") })
                {
                    var c = new TmsConnection { Server = location, Pipe = name, User = "u" };
                    Assert.Throws<ConnectException>(() => c.EnsureConnected());
                    Assert.Equal(0, c.Cid);
                }
                // Creating Root\remote\TM_SERVER\TMS2 is enough to make server 'remote' with pipe
                // TMS2 reachable, under its own Cid.
                Directory.CreateDirectory(Path.Combine(s.Root, "remote", "TM_SERVER", "TMS2"));
                var r = new TmsConnection { Server = "remote", Pipe = "TMS2" };
                r.EnsureConnected();
                Assert.NotEqual(s.Cid, r.Cid);
                r.Close();
                // A second Close is accepted, and Cid stays 0.
                r.Close();
                Assert.Equal(0, r.Cid);
                // A Cid with no open connection behind it gives null instead of throwing.
                Assert.Null(Fns.TryGetTagName(s.Cid + 100, TagType.TS, 1, 2, 3));
            }
        }
    }
}
