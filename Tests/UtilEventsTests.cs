/*
 * Checks the listener stores: EventManager, whose constructor flag chooses whether listeners are
 * kept alive, and WeakDelegatesManager. Listener records the raised arguments as text, so the got
 * lists show which listeners ran and in what order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using QUANOVAN.Soldario.Util.Events;
using Xunit;

namespace TallaNix.Tests;

public class UtilEventsTests
{
    class Listener
    {
        public readonly List<string> Got;
        public Listener(List<string> got) { Got = got; }
        public void On(int a, string b) { Got.Add(b + a); }
    }

    static readonly List<string> StaticGot = new List<string>();
    static void OnStatic(int a, string b) { StaticGot.Add(b + a); }

    /// <summary>
    /// Not inlined, so once the call returns the new Listener is referenced only by the manager and
    /// the collector can reclaim it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void AddWeak(Action<Listener> add, List<string> got) => add(new Listener(got));

    [Fact]
    public void CollectedWeakListenersAreDroppedStrongLiveAndStaticOnesKept()
    {
        var got = new List<string>();
        var weak = new EventManager<int, string>(false);
        var strong = new EventManager<int, string>(true);
        var manager = new WeakDelegatesManager();
        var alive = new Listener(got);
        AddWeak(l => weak.AddListener(l.On), got);
        AddWeak(l => strong.AddListener(l.On), got);
        AddWeak(l => manager.AddListener(new Action<int, string>(l.On)), got);
        manager.AddListener(new Action<int, string>(alive.On));
        StaticGot.Clear();
        manager.AddListener(new Action<int, string>(OnStatic));
        // Collecting, running finalizers and collecting again removes the unreferenced listeners
        // before the raises.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        weak.Raise(1, "w");
        strong.Raise(2, "s");
        manager.Raise(3, "m");
        // The strong manager kept its otherwise unreferenced listener, and alive fires through the
        // weak manager; the other two lost listeners were collected.
        Assert.Equal(new[] { "s2", "m3" }, got);
        // A static method has no target to collect, so it stays registered.
        Assert.Equal(new[] { "m3" }, StaticGot);
        // Keeps alive reachable until after the raises.
        GC.KeepAlive(alive);
    }

    [Fact]
    public void RemoveListenerRemovesEveryEntryWithSameTargetAndMethod()
    {
        var got = new List<string>();
        Listener a = new Listener(got), b = new Listener(got);
        var weak = new WeakDelegatesManager();
        weak.AddListener(new Action<int, string>(a.On));
        weak.AddListener(new Action<int, string>(a.On));
        weak.AddListener(new Action<int, string>(b.On));
        // Both entries for a are removed and b's entry remains, so each manager calls one
        // listener.
        weak.RemoveListener(new Action<int, string>(a.On));
        weak.Raise(1, "w");
        var manager = new EventManager<int, string>(true);
        manager.AddListener(a.On);
        manager.AddListener(a.On);
        manager.AddListener(b.On);
        manager.RemoveListener(a.On);
        manager.Raise(2, "s");
        Assert.Equal(new[] { "w1", "s2" }, got);
    }

    [Fact]
    public void RaiseIteratesSnapshotAndStopsAtThrowingListener()
    {
        var got = new List<string>();
        var late = new Listener(got);
        var manager = new EventManager<int, string>(true);
        manager.AddListener((a, b) => { got.Add("first"); manager.AddListener(late.On); });
        // The listener added during Raise is not called in that same Raise.
        manager.Raise(1, "x");
        Assert.Equal(new[] { "first" }, got);

        var failing = new EventManager<int, string>(true);
        failing.AddListener((a, b) => throw new InvalidOperationException());
        failing.AddListener(late.On);
        // The listener's exception arrives wrapped in TargetInvocationException, and the second
        // listener is not called, so got is unchanged.
        var ex = Assert.Throws<TargetInvocationException>(() => failing.Raise(1, "x"));
        Assert.IsType<InvalidOperationException>(ex.InnerException);
        Assert.Equal(new[] { "first" }, got);
    }
}
