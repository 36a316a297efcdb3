using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalviDex;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Harmony's patches and the stand-ins' state are process-wide, so all tests stay in this one class.
public class PluginTests
{
    /// <summary>
    /// Must stay above Loaded: static fields initialise in textual order, and Load writes into this
    /// buffer.
    /// </summary>
    private static readonly StringWriter Output = new();
    private static readonly string Loaded = Load();

    private static string Load()
    {
        Console.SetOut(Output);
        new GameObject("BepInEx").AddComponent<Plugin>();
        // Captured before any test constructor clears the buffer, so the load message survives for
        // LoadAppliesEveryPatch.
        return Output.ToString();
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so this clears the buffer before every test.
    /// </summary>
    public PluginTests() => Output.GetStringBuilder().Clear();

    /// <summary>
    /// Splitting yields one piece more than there are matches: "a x b x" split on "x" gives 3
    /// pieces, so 2.
    /// </summary>
    private static int Count(string text) => Output.ToString().Split(text).Length - 1;

    private static HoarderBugAI NewBug(bool server = true, int state = 0)
    {
        HoarderBugAI bug = new GameObject("bug").AddComponent<HoarderBugAI>();
        bug.IsServer = server;
        bug.currentBehaviourStateIndex = state;
        return bug;
    }

    // Frames of 1/64 s add up exactly.
    private static void Run(HoarderBugAI bug, int frames)
    {
        Time.deltaTime = 1 / 64f;
        for (int i = 0; i < frames; i++) bug.gameObject.SendMessage("Update");
    }

    [Fact]
    public void LoadAppliesEveryPatch()
    {
        Assert.Contains("TICKING HOARDING BUGS LOADED!", Loaded);
        Assert.Equal(5, Harmony.GetAllPatchedMethods().Count());
    }

    [Fact]
    public void ServerBugGetsOneFuseAndFullHp()
    {
        // The third run, after HP is set to 5, checks that HP goes back to 10000 on a later frame
        // and not only on the first; two earlier frames check that no second fuse is added.
        HoarderBugAI bug = NewBug(), client = NewBug(server: false), dead = NewBug();
        dead.isEnemyDead = true;
        Run(bug, 2);
        bug.enemyHP = 5;
        Run(bug, 1);
        Run(client, 1);
        Run(dead, 1);

        Assert.Same(bug, bug.GetComponent<BugFuse>().Bug);
        Assert.Single(Resources.FindObjectsOfTypeAll<BugFuse>(), f => f.gameObject == bug.gameObject);
        Assert.False(bug.GetComponent<BugFuse>().Armed);
        Assert.Equal(10000, bug.enemyHP);
        Assert.Null(client.GetComponent<BugFuse>());
        Assert.Null(dead.GetComponent<BugFuse>());
    }

    [Fact]
    public void StateTwoArmsOnceAndKeepsTheBugAngry()
    {
        HoarderBugAI bug = NewBug(state: 2);
        Run(bug, 10);
        // Resetting state and timer after arming checks that later frames force them back, while
        // "armed!" is still printed once over 11 frames.
        bug.currentBehaviourStateIndex = 0;
        bug.angryTimer = 0;
        Run(bug, 1);

        Assert.Equal(1, Count("armed!"));
        Assert.Equal(2, bug.currentBehaviourStateIndex);
        Assert.Equal(30f, bug.angryTimer);
    }

    [Fact]
    public void HitOnlyKillsAClientBug()
    {
        HoarderBugAI bug = NewBug(), client = NewBug(server: false);
        bug.enemyHP = client.enemyHP = 1;
        bug.HitEnemy(1);
        client.HitEnemy(1);
        // No frame has run, so 9999 shows the server hit is taken from 10000 rather than from the
        // 1 set above.
        Assert.Equal(9999, bug.enemyHP);
        Assert.False(bug.isEnemyDead);
        Assert.True(client.isEnemyDead);
    }

    [Fact]
    public void BugNeverBites()
    {
        HoarderBugAI bug = NewBug();
        bug.OnCollideWithPlayer();
        bug.HitPlayerServerRpc();
        Assert.Equal(0, Count("bites"));
    }

    [Fact]
    public void KillEnemyOnServerWaitsForTheFuse()
    {
        HoarderBugAI bug = NewBug(), client = NewBug(server: false);
        // Called before and after the first frame, so both with and without a fuse attached.
        bug.KillEnemy();
        Run(bug, 1);
        bug.KillEnemy();
        client.KillEnemy();
        Assert.False(bug.isEnemyDead);
        Assert.True(client.isEnemyDead);
    }

    [Fact]
    public void BeepsSpeedUpOnTheFirstSourceWithTheBestClip()
    {
        HoarderBugAI bug = NewBug(state: 2);
        bug.creatureSFX = new GameObject("sfx").AddComponent<AudioSource>();
        bug.creatureVoice = new GameObject("voice").AddComponent<AudioSource>();
        List<int> beeps = new();
        // 7 s of 64 frames; a frame is recorded whenever the count of sfx beep lines grows, so
        // gaps are in frames: the first is 70 to 71 frames, about 1.1 s, the last 1 to 12, never
        // growing.
        for (int frame = 0; frame < 7 * 64; frame++)
        {
            Run(bug, 1);
            if (Count("sfx plays TickingBugFallbackBeep") > beeps.Count) beeps.Add(frame);
        }
        int[] gaps = beeps.Zip(beeps.Skip(1), (a, b) => b - a).ToArray();
        Assert.InRange(gaps[0], 70, 71);
        Assert.InRange(gaps[^1], 1, 12);
        Assert.Equal(gaps.OrderDescending(), gaps);
        Assert.Equal(0, Count("voice"));

        Output.GetStringBuilder().Clear();
        // Creating the clip registers it in Object.All, where FindObjectsOfTypeAll can find it.
        AudioClip.Create("LandmineMineBeep", 1, 1, 1, false);
        // A bug with no audio sources must print nothing, so the single "plays" comes from the
        // voice-only bug below.
        Run(NewBug(state: 2), 2);
        bug = NewBug(state: 2);
        bug.creatureVoice = new GameObject("voice").AddComponent<AudioSource>();
        Run(bug, 2);
        Assert.Equal(1, Count("plays"));
        Assert.Equal(1, Count("voice plays LandmineMineBeep"));
    }

    [Fact]
    public void FuseExplodesAtSevenSecondsAndKillsTheBug()
    {
        HoarderBugAI bug = NewBug(state: 2);
        bug.transform.position = new Vector3(1, 2, 3);
        // 448 frames of 1/64 s reach exactly 7 s; the fuse must not have fired yet.
        Run(bug, 7 * 64);
        Assert.False(bug.isEnemyDead);
        Run(bug, 1);
        Assert.True(bug.isEnemyDead);
        // 64 more frames check the explosion is not repeated; its position is 0.5 above the bug.
        Run(bug, 64);
        Assert.Equal(1, Count("BOOM!"));
        Assert.Equal(1, Count("Explosion at (1, 2.5, 3): kill range 5.7, damage range 6, damage 50"));
    }
}
