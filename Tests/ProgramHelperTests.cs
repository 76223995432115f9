/*
 * Checks the helpers in isolation. Tag ids pack channel, RTU and point into one uint and give 0
 * when out of range. LaggedExecutionManager runs an action once after a burst of orders. The key
 * mapping of EmbeddedAssemblyLoader works in both directions.
 */
using System;
using System.Diagnostics;
using System.Threading;
using TallaNix.UI.Services;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>003's tag-id helpers, LaggedExecutionManager, EmbeddedAssemblyLoader.</summary>
    public class ProgramHelperTests
    {
        /// <summary>
        /// Channel takes the top byte, RTU the next and point the low 16 bits: (1,2,3) gives
        /// 0x01020003. The valid ranges are channel 0..255, RTU 1..255 and point 1..65535. Anything
        /// outside them packs to 0, and the text form with spaces around it gives the same result.
        /// </summary>
        [Theory]
        [InlineData(1, 2, 3, 0x01020003u)]
        [InlineData(0, 255, 65535, 0x00FFFFFFu)]
        [InlineData(200, 1, 1, 0xC8010001u)]
        [InlineData(1, 2, 0, 0u)]
        [InlineData(1, 0, 3, 0u)]
        [InlineData(1, 256, 3, 0u)]
        [InlineData(1, 2, 65536, 0u)]
        [InlineData(256, 2, 3, 0u)]
        [InlineData(-1, 2, 3, 0u)]
        public void TagIdPacksChannelRtuPointAndIsZeroOutOfRange(int channel, int rtu, int point, uint expected)
        {
            Assert.Equal(expected, Utils.ToTagId(channel, rtu, point));
            Assert.Equal(expected, Utils.ToTagId($" {channel}:{rtu}:{point} "));
            if (expected == 0) return;
            Assert.Equal($"{channel}:{rtu}:{point}", Utils.FormatTagId(expected));
            Assert.True(Utils.Parse(expected, out var c, out var r, out var p));
            Assert.Equal((channel, rtu, point), (c, r, p));
        }

        [Fact]
        public void TagIdTextNeedsThreeNumbersAndParseRefusesAnEmptyRtuOrPoint()
        {
            // Two numbers give 0, while a part that is not a number throws FormatException. Parse
            // refuses ids whose RTU byte or point half is zero, yet 0 still formats as "0:0:0".
            Assert.Equal(0u, Utils.ToTagId("1:2"));
            Assert.Throws<FormatException>(() => Utils.ToTagId("1:x:3"));
            Assert.False(Utils.Parse(0x01000003u, out _, out _, out _));
            Assert.False(Utils.Parse(0x01020000u, out _, out _, out _));
            Assert.Equal("0:0:0", Utils.FormatTagId(0));
        }

        [Fact]
        public void LaggedExecutionRunsOnceAfterABurstOnAWorkerAndAtOnceOnDispose()
        {
            var runs = 0;
            var thread = 0;
            var ran = new AutoResetEvent(false);
            var manager = new LaggedExecutionManager(() =>
            {
                Interlocked.Increment(ref runs);
                thread = Thread.CurrentThread.ManagedThreadId;
                ran.Set();
            });
            var sw = Stopwatch.StartNew();
            // The last of four orders 60 ms apart comes at about 180 ms. With the wait of about
            // 200 ms, the single run starts no earlier than roughly 380 ms, on a worker thread.
            for (var i = 0; i < 4; i++) { manager.OrderExecution(); Thread.Sleep(60); }
            Assert.True(ran.WaitOne(3000));
            Assert.InRange(sw.ElapsedMilliseconds, 380, 3000);
            Thread.Sleep(300);
            Assert.Equal(1, runs);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);

            // An order after the run starts a new wait; Dispose cuts it short.
            sw.Restart();
            // A new order waits again, but Dispose runs it at once, well inside 190 ms, so the run
            // count reaches 2.
            manager.OrderExecution();
            manager.Dispose();
            Assert.True(ran.WaitOne(3000));
            Assert.InRange(sw.ElapsedMilliseconds, 0, 190);
            Assert.Equal(2, runs);

            // An action that throws once does not stop later orders.
            var fail = true;
            // The first run throws and clears fail. The next order must still run the action,
            // which signals ran.
            var failing = new LaggedExecutionManager(() => { if (fail) { fail = false; throw new InvalidOperationException(); } ran.Set(); });
            failing.OrderExecution();
            Assert.True(SpinWait.SpinUntil(() => !fail, 3000));
            Thread.Sleep(100);
            failing.OrderExecution();
            Assert.True(ran.WaitOne(3000));
        }

        [Fact]
        public void EmbeddedAssemblyLoaderMapsNamesToResourceKeysAndFindsNoEmbeddedAssemblies()
        {
            // Dots turn into underscores and "_dll" is appended. ResourceNameToFileName turns the
            // key back into the dotted file name ending in ".dll".
            Assert.Equal("QUANOVAN_Soldario_Util_dll", EmbeddedAssemblyLoader.AssemblyNameToInternalKey("QUANOVAN.Soldario.Util"));
            Assert.Equal("QUANOVAN.Soldario.Util.dll", EmbeddedAssemblyLoader.ResourceNameToFileName("QUANOVAN_Soldario_Util_dll"));
            var loader = new EmbeddedAssemblyLoader();
            loader.Initialize(false);
            // Load with a key that has no embedded assembly gives null.
            Assert.Null(loader.Load(EmbeddedAssemblyLoader.AssemblyNameToInternalKey("DevExpress")));
        }
    }
}
