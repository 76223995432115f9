/*
 * Checks the Invoker1 and Invoker1X runners. The test Invoker logs 'ok' from its success callback
 * and 'clear' from ClearData, so the joined log shows which steps ran and in what order. The
 * operation can cancel through its ref bool, fail by throwing, or block on an event, so the tests
 * can watch the running state and a refused second Start. The Cleared and done events let the test
 * wait for work that finishes on another thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QUANOVAN.Soldario.Util;
using QUANOVAN.Soldario.Util.Async;
using Xunit;

namespace TallaNix.Tests;

public class UtilAsyncTests
{
    class Data { public readonly List<string> Log = new List<string>(); }

    class Invoker : Invoker1<Data>
    {
        public readonly ManualResetEventSlim Cleared = new ManualResetEventSlim();
        /// <summary>
        /// The log is locked because in async mode the callbacks may run off the test thread.
        /// </summary>
        public Invoker(bool async, OperationAction<Data> op)
            : base(async, op, d => { lock (d.Log) d.Log.Add("ok"); }) { }
        protected override void ClearData(Data data)
        {
            lock (data.Log) data.Log.Add("clear");
            Cleared.Set();
        }
    }

    static string Log(Data d) => string.Join(" ", d.Log);

    [Theory]
    [InlineData(false, false, "ok clear")]
    [InlineData(false, true, "clear")]
    [InlineData(true, false, "ok clear")]
    [InlineData(true, true, "clear")]
    public void Invoker1RunsSuccessCallbackUnlessCancelledAndAlwaysClearsData(bool async, bool cancel, string expected)
    {
        var data = new Data();
        // Setting the ref flag cancels the run: the success callback is skipped while ClearData
        // still runs, which leaves 'clear' alone in the log.
        var invoker = new Invoker(async, (Data d, ref bool c) => c = cancel);
        invoker.Start(data);
        Assert.True(invoker.Cleared.Wait(10000));
        Assert.Equal(expected, Log(data));
        Assert.False(invoker.InAction);
    }

    [Fact]
    public void Invoker1SyncFailureRethrowsClearsAndAllowsRestart()
    {
        var data = new Data();
        var fail = true;
        var invoker = new Invoker(false, (Data d, ref bool c) => { if (fail) throw new InvalidOperationException(); });
        Assert.Throws<InvalidOperationException>(() => invoker.Start(data));
        Assert.False(invoker.InAction);
        fail = false;
        invoker.Start(data);
        // The failed run logged 'clear' before its exception reached the caller, and the restart
        // then added 'ok clear'.
        Assert.Equal("clear ok clear", Log(data));
    }

    [Fact]
    public void Invoker1RefusesSecondStartWhileRunning()
    {
        var release = new ManualResetEventSlim();
        var data = new Data();
        var invoker = new Invoker(true, (Data d, ref bool c) => release.Wait(10000));
        invoker.Start(data);
        // The operation is still blocked on release, so the runner reports itself busy and a
        // second Start throws.
        Assert.True(invoker.InAction);
        Assert.Throws<GeneralException>(() => invoker.Start(new Data()));
        release.Set();
        Assert.True(invoker.Cleared.Wait(10000));
        Assert.Equal("ok clear", Log(data));
    }

    [Fact]
    public void Invoker1XCallsSuccessWithDataOnPoolThreadAndRefusesSecondStart()
    {
        var release = new ManualResetEventSlim();
        var done = new ManualResetEventSlim();
        string got = null;
        int opThread = 0;
        var invoker = new Invoker1X<string>(
            s => { opThread = Thread.CurrentThread.ManagedThreadId; release.Wait(10000); },
            s => { got = s; done.Set(); });
        invoker.Start("a");
        Assert.Throws<GeneralException>(() => invoker.Start("b"));
        release.Set();
        Assert.True(done.Wait(10000));
        Assert.Equal("a", got);
        // The operation ran on a different thread from the test.
        Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, opThread);
        // done is set inside the success callback, so InAction may still be true for a moment; the
        // spin waits for it to clear before restarting.
        Assert.True(SpinWait.SpinUntil(() => !invoker.InAction, 10000));
        done.Reset();
        invoker.Start("c");
        Assert.True(done.Wait(10000));
        Assert.Equal("c", got);
    }
}
