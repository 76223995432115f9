/*
 * Calls CfShare against a TmsStubRoot fixture whose Cfs handle maps server paths onto a local
 * machine directory holding a TM_SERVER\TMS folder. It covers file transfer, file time,
 * properties, listing, search and deletion, as well as connecting, compression, edit grabs, ini
 * and conf strings, and user credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using QUANOVAN.Soldario.TmsClient.Wraps;
using QUANOVAN.Soldario.Util;
using Xunit;

namespace TallaNix.Tests
{
    public class TmsClientCfShareTests
    {
        /// <summary>
        /// Maps to ServerDir\_if_sect_ctl.cfg, as the check at 522 shows.
        /// </summary>
        const string Conf = @"TM_SERVER\TMS\_if_sect_ctl.cfg";

        [Fact]
        public void FilesGoUpAndDownThroughTheCfsHandle()
        {
            using (var s = new TmsStubRoot())
            {
                var local = Path.Combine(s.Root, "local.cfg");
                var back = Path.Combine(s.Root, "back.cfg");
                uint err;
                string errText;
                Assert.False(CfShare.TryGetFile(s.Cfs, Conf, local, 3000, out err, out errText));
                // 2 is the Win32 file-not-found code; the missing server folder at 526 gives 3,
                // path not found.
                Assert.Equal(2u, err);
                Assert.False(string.IsNullOrEmpty(errText));
                bool notFound;
                Win32.FILETIME ft;
                Assert.False(CfShare.TryGetFileTime(s.Cfs, Conf, out ft, out notFound));
                Assert.True(notFound);

                File.WriteAllText(local, "конфигурация");
                Assert.True(CfShare.TryPutFile(s.Cfs, Conf, local, 3000, out err, out errText));
                Assert.Equal("конфигурация", File.ReadAllText(Path.Combine(s.ServerDir, "_if_sect_ctl.cfg")));
                Assert.True(CfShare.TryGetFile(s.Cfs, Conf, back, 3000));
                Assert.Equal("конфигурация", File.ReadAllText(back));
                Assert.False(CfShare.TryPutFile(s.Cfs, @"TM_SERVER\NONE\x.cfg", local, 3000, out err, out errText));
                Assert.Equal(3u, err);

                Assert.True(CfShare.TryGetFileTime(s.Cfs, Conf, out ft));
                // FILETIME stores two 32-bit halves; shifting the high half by 32 and OR-ing the
                // low half gives the 64-bit UTC file time.
                var written = DateTime.FromFileTimeUtc((long)ft.dwHighDateTime << 32 | ft.dwLowDateTime);
                Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(s.ServerDir, "_if_sect_ctl.cfg")), written);
                CFS_FILE_PROPERTIES props;
                Assert.True(CfShare.TryGetFilePropreties(s.Cfs, Conf, out props));
                // The size matches the UTF-8 byte count because WriteAllText wrote no byte order
                // mark; 0x80 is the Win32 normal-file attribute.
                Assert.Equal((ulong)Encoding.UTF8.GetByteCount("конфигурация"), props.FileSize);
                Assert.Equal(0x80u, props.Attributes);

                // Names come back in no promised order, hence the sort. A missing folder gives
                // null, not an empty list, and so does a search with no match at 543.
                Assert.Equal(new[] { "_if_sect_ctl.cfg", "objects.txt" }, CfShare.cfsDirEnum(s.Cfs, @"TM_SERVER\TMS").OrderBy(n => n));
                Assert.Null(CfShare.cfsDirEnum(s.Cfs, @"TM_SERVER\NONE"));
                string fText;
                int fErr;
                var found = CfShare.cfsFFindItems(s.Cfs, @"TM_SERVER\TMS\*.cfg", out fText, out fErr);
                Assert.Equal("_if_sect_ctl.cfg", found.Single().Name);
                Assert.Equal(props.FileSize, found[0].FileSize);
                Assert.Null(CfShare.cfsFFindItems(s.Cfs, @"TM_SERVER\TMS\*.none", out fText, out fErr));

                Assert.Equal(Path.GetFullPath(s.Machine), CfShare.GetBasePath(s.Cfs));
                // The second delete fails because the file is already gone.
                Assert.True(CfShare.TryFileDelete(s.Cfs, Conf));
                Assert.False(CfShare.TryFileDelete(s.Cfs, Conf));
                Assert.False(File.Exists(Path.Combine(s.ServerDir, "_if_sect_ctl.cfg")));
            }
        }

        [Fact]
        public void CfsConnectNamesAMachine()
        {
            using (var s = new TmsStubRoot())
            {
                string text;
                int err;
                // An empty machine name connects locally, returning a nonzero handle.
                var h = CfShare.cfsConnect("", out text, out err);
                Assert.NotEqual(0u, h);
                Assert.Equal(CfShare.CFS_USER_LOCAL, CfShare.cfsGetConnectionType(h));
                Assert.Equal(new[] { "TMS" }, CfShare.cfsDirEnum(h, "TM_SERVER"));
                Assert.Equal(0u, CfShare.cfsDisconnect(h));
                // After disconnecting, the handle no longer works. An unknown machine gives handle
                // 0 and a nonzero error.
                Assert.Null(CfShare.cfsDirEnum(h, "TM_SERVER"));
                Assert.Equal(0u, CfShare.cfsConnect("nowhere", out text, out err));
                Assert.NotEqual(0, err);
            }
        }

        [Fact]
        public void CompressAndDecompressRoundTrip()
        {
            var data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("схема;условие;скрипт\n", 200)));
            byte[] packed, unpacked;
            Assert.True(CfShare.TryCompress(data, out packed));
            // Repetitive text must shrink. Decompression succeeds with the exact size or none,
            // fails with a size one byte short or with bytes that are not compressed data, and
            // random data still round-trips.
            Assert.True(packed.Length < data.Length);
            Assert.True(CfShare.TryDecompress(packed, out unpacked, data.Length));
            Assert.Equal(data, unpacked);
            Assert.True(CfShare.TryDecompress(packed, out unpacked));
            Assert.Equal(data, unpacked);
            Assert.False(CfShare.TryDecompress(packed, out unpacked, data.Length - 1));
            Assert.False(CfShare.TryDecompress(new byte[] { 1, 2, 3 }, out unpacked));
            var big = new byte[200000];
            new Random(1).NextBytes(big);
            Assert.True(CfShare.TryCompress(big, out packed));
            Assert.True(CfShare.TryDecompress(packed, out unpacked, big.Length));
            Assert.Equal(big, unpacked);
        }

        [Fact]
        public void EditGrabSeesRecentHoldersOnly()
        {
            using (var s = new TmsStubRoot())
            {
                IList<string> holders;
                // The first grab reports no holders; the same user grabbing again succeeds.
                // "localhost" reaches the same records as "", so another user is refused and told
                // who holds the file, while a different file is free.
                Assert.True(CfShare.TryEditGrab("", Conf, "anna", out holders));
                Assert.Null(holders);
                Assert.True(CfShare.TryEditGrab("", Conf, "anna", out holders));
                Assert.False(CfShare.TryEditGrab("localhost", Conf, "boris", out holders));
                Assert.Equal(new[] { "anna" }, holders);
                Assert.True(CfShare.TryEditGrab("", "other.cfg", "boris", out holders));
                CfShare.EditGrabOff("", Conf, "anna");
                CfShare.EditGrabOff("", Conf, "boris");
                Assert.True(CfShare.TryEditGrab("", Conf, "boris", out holders));
                CfShare.EditGrabOff("", Conf, "boris");

                // a holder grabbed seven hours ago no longer counts
                var old = UnixDateTime.ToUnixDateTime(DateTime.UtcNow.AddHours(-7)).TotalTicks;
                // A record is one line of path with forward slashes, user and tick count,
                // separated by tabs; the seven-hour-old entry does not block the grab.
                File.AppendAllText(s.Machine + ".grab", "TM_SERVER/TMS/_if_sect_ctl.cfg\tvera\t" + old + "\n");
                Assert.True(CfShare.TryEditGrab("", Conf, "boris", out holders));
            }
        }

        [Fact]
        public void IniAndConfStringsAreReadFromServerFiles()
        {
            using (var s = new TmsStubRoot())
            {
                File.WriteAllText(Path.Combine(s.ServerDir, "tms.ini"), "; comment\n[Main]\nName = Подстанция\n[Other]\nName=x\n");
                Directory.CreateDirectory(Path.Combine(s.Machine, "conf"));
                File.WriteAllText(Path.Combine(s.Machine, "conf", "sys.cfg"), "[Paths]\r\nBase=/srv/tm\r\n");
                var ini = @"TM_SERVER\TMS\tms.ini";
                // Section and key names match case-insensitively and spaces around '=' are
                // trimmed. A missing key gives the default, a length of 6 cuts the value to three
                // letters, and a missing file gives null. GetConfStringEx takes a path relative to
                // the machine directory with no handle.
                Assert.Equal("Подстанция", CfShare.GetIniString(s.Cfs, ini, "main", "NAME", "def"));
                Assert.Equal("x", CfShare.GetIniString(s.Cfs, ini, "Other", "Name", "def"));
                Assert.Equal("def", CfShare.GetIniString(s.Cfs, ini, "Main", "Missing", "def"));
                Assert.Equal("Под", CfShare.GetIniString(s.Cfs, ini, "Main", "Name", "def", 6));
                Assert.Null(CfShare.GetIniString(s.Cfs, @"TM_SERVER\TMS\none.ini", "Main", "Name", "def"));
                Assert.Equal("/srv/tm", CfShare.GetConfStringEx(@"conf\sys.cfg", "Paths", "Base", "d"));
                Assert.Equal("d", CfShare.GetConfStringEx(@"conf\sys.cfg", "Paths", "None", "d"));
            }
        }

        [Fact]
        public void HostServicesAnswerPlainly()
        {
            // Needs no fixture: the name and password set here are returned as stored.
            CfShare.cfsSetUser("оператор", "secret");
            string name, pass;
            CfShare.GetUser(out name, out pass);
            Assert.Equal("оператор", name);
            Assert.Equal("secret", pass);
            Assert.Equal("оператор", CfShare.GetUserName());
        }
    }
}
