/*
 * Checks small self-contained helpers with direct calls and no game time: the priority queue, time
 * formatting, tag checks and the And gate.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LeafTests
{
    [Fact]
    public void PriorityQueue_DequeuesSmallestPriorityFirst()
    {
        // A min queue: the lowest priority number comes out first.
        var q = new DarkMachine.Collections.PriorityQueue<string, int>();
        q.Enqueue("c", 3);
        q.Enqueue("a", 1);
        q.Enqueue("d", 4);
        q.Enqueue("b", 2);
        var order = new List<string>();
        while (q.Count > 0)
        {
            order.Add(q.Dequeue());
        }
        Assert.Equal(new[] { "a", "b", "c", "d" }, order);
        // Peek on an empty queue throws rather than returning a default.
        Assert.Throws<System.InvalidOperationException>(() => { q.Peek(); });
    }

    [Fact]
    public void SecondsToTimeString_DropsHoursWithDefaultFormat()
    {
        // 4000 s is 1:06:40; the default format drops the hour and prints 06:40.
        Assert.Equal("06:40", DarkMachineFunctions.SecondsToTimeString(4000));
        Assert.Equal("01:06:40", DarkMachineFunctions.SecondsToTimeString(4000, @"hh\:mm\:ss"));
    }

    [Fact]
    public void ObjectTagger_TagCheckMatchesAnyTagOnTheObjectOnly()
    {
        StubHost.Reset();
        var parent = new GameObject("parent");
        parent.AddComponent<ObjectTagger>().tags.Add("Player");
        var child = new GameObject("child");
        child.transform.SetParent(parent.transform);

        Assert.True(ObjectTagger.TagCheck(parent, new[] { "Enemy", "Player" }));
        Assert.False(ObjectTagger.TagCheck(parent, new string[0]));
        // Tags are read only from the object itself, not from its parent.
        Assert.False(ObjectTagger.TagCheck(child, "Player"));
    }

    [Fact]
    public void GateAnd_FiresOnEveryChange_AndNandInverts()
    {
        StubHost.Reset();
        var gate = new GameObject("gate").AddComponent<UT_Gate_And>();
        var fired = new List<bool>();
        gate.trueEvent.AddListener(() => fired.Add(true));
        gate.falseEvent.AddListener(() => fired.Add(false));
        gate.SetA(true);
        gate.SetB(true);
        gate.nand = true;
        gate.Check();
        // SetA(true) with B false fires false; SetB(true) fires true; with nand set, Check inverts
        // the result to false.
        Assert.Equal(new[] { false, true, false }, fired);
    }
}
