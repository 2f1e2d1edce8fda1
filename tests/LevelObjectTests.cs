/*
 * Exercises level-object components in a scene built through the GameTest helpers. It covers the
 * charged Gizborn mechanism and its trebuchet variant, task sounds and switches, worker resource
 * icons, hero invisibility, group and advanced highlights, and the blocked-path dots. Many objects
 * come from Lo, which adds a LevelObject with a Ready state that queues the chop task and a Fire
 * state that passes to Fired after half a second. On then writes private fields by name and
 * activates the object, so fields are in place before the component runs. Tests drive behaviour by
 * setting CurrentStateName, sending Unity messages and advancing frames or time, then assert on
 * states, materials, counts and event logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belmera.Common.Audio;
using Belmera.Common.Events;
using Belmera.Common.Triggers;
using Belmera.Game.LevelObject;
using Belmera.Game.LevelObject.Components.Runner;
using Belmera.Game.LevelObject.Components.Work;
using Belmera.Game.LevelObject.Components.Worker;
using Belmera.Game.NavGraph;
using Belmera.Game.Resources;
using Belmera.Game.TaskManagement;
using Belmera.Utils.Cache;
using Level;
using UnityEngine;
using Xunit;

public class LevelObjectTests : GameTest
{
    /// <summary>
    /// One chop task instance is given to Ready's task list and to TreeAndLamp's sound and
    /// switcher, so all three refer to the same task.
    /// </summary>
    private readonly Task _chop = Asset<Task>("Chop");
    /// <summary>
    /// Three separate materials, so AssertMaterials can tell by reference which one a renderer
    /// holds: Sprited starts every sprite on _original, and the highlight components are handed
    /// _glow and _advanced.
    /// </summary>
    private readonly Material _original = new Material(), _glow = new Material(), _advanced = new Material();

    /// <summary>An inactive level object; Ready queues the chop task, Fire turns into Fired.</summary>
    private GameObject Lo(string state, params Type[] types)
    {
        // Prepend plus Distinct puts LevelObject first and keeps it once, so Lo<LevelObject> can
        // pass typeof(LevelObject) again without adding a second component.
        var go = Build(state, null, types.Prepend(typeof(LevelObject)).Distinct().ToArray());
        // The current state name and the state list are written by private field name, so a test
        // can start an object in any state, including names such as Idle or Work that have no
        // entry in this list.
        Set(go.GetComponent<LevelObject>(), "_currentStateName", state, "_states", new List<LevelObjectState>
            { new LevelObjectState { Name = "Ready", Tasks = { _chop } }, new LevelObjectState { Name = "Fire", NextState = "Fired", Duration = 0.5f } });
        return go;
    }

    private static T On<T>(GameObject go, params object[] fields) where T : Component
    {
        // The fields array alternates names and values and is applied before activation, so the
        // component already holds its configuration when it becomes active.
        Set(go.GetComponent<T>(), fields);
        go.SetActive(true);
        return go.GetComponent<T>();
    }

    /// <summary>
    /// Adds T next to the LevelObject, configures T and activates it; Lo&lt;LevelObject&gt;(s)
    /// gives a plain level object in state s.
    /// </summary>
    private T Lo<T>(string state, params object[] fields) where T : Component => On<T>(Lo(state, typeof(T)), fields);

    /// <summary>
    /// Goes through the LevelObject on the same GameObject, so it works for whatever component a
    /// test holds, as in Select(State) over targets or heroes.
    /// </summary>
    private static string State(Component c) => c.GetComponent<LevelObject>().CurrentStateName;

    private static void Cycle(Component gizborn)
    {
        EngineHost.Frame();
        // The tests expect Processing to be refused, with the mechanism falling back to Idle, when
        // no acceptable target exists.
        gizborn.GetComponent<LevelObject>().CurrentStateName = "Processing";
        Run(2.5f, 0.25f); // a second's charge, then Fire's half second into Fired
    }

    /// <summary>
    /// Only targets in Idle are acceptable, and a hit moves a target to Hit. With an empty targets
    /// array the Target tag is used to find candidates instead, as the second test shows.
    /// </summary>
    private GizbornMechanism Gizborn(LevelObject[] targets) =>
        Lo<GizbornMechanism>("Idle", "_targets", targets,
            "_targetAcceptableStateNames", new[] { "Idle" }, "_targetStateName", "Hit", "_processingTime", 1f, "_targetTag", "Target");

    [Fact]
    public void GizbornChargesFiresAndHitsItsFirstAcceptableTarget()
    {
        // The first target is in Work and so not acceptable; the second, in Idle, is the one
        // expected to be hit.
        var targets = new[] { "Work", "Idle" }.Select(s => Lo<LevelObject>(s)).ToArray();
        var gizborn = Gizborn(targets);
        var log = new List<string>();
        // Records each mechanism event with the charge ratio as a whole percent; a Ratio of 0.25
        // gives (int)25.0 = 25.
        EventManager.Instance.AddEventListener<GizbornMechanismEvent>(e => log.Add($"{e.EventSubtype} {(int)(gizborn.Ratio * 100)}"));
        EventManager.Instance.AddEventListener<TriggerHandlerEvent>(e => log.Add(e.EventSubtype.ToString()));
        // Starts a GizbornMechanismTrigger handler, whose Triggered and TriggerActivated events
        // show up in the log right after Processing.
        Asset<GizbornMechanismTrigger>("Trigger").GetHandler().Start();
        Cycle(gizborn);
        // Four Update entries at 25, 50, 75 and 100 fit the one-second _processingTime advanced in
        // quarter-second steps, followed by Fire at full charge.
        Assert.Equal("Processing 0,Triggered,TriggerActivated,Update 25,Update 50,Update 75,Update 100,Fire 100", string.Join(",", log));
        // Appending the mechanism checks that it has returned to Idle after firing, while the Work
        // target is left untouched.
        Assert.Equal(new[] { "Work", "Hit", "Idle" }, targets.Append(gizborn.Gizborn).Select(State));
    }

    [Fact]
    public void GizbornTakesTaggedTargetsWrapsAndIdlesWithoutAnAcceptableOne()
    {
        // Fixes Unity's random seed so any random pick among tagged targets repeats between runs.
        UnityEngine.Random.InitState(2);
        var tagged = new[] { "Idle", "Work", "Work" }.Select(s => Lo<LevelObject>(s)).ToArray();
        foreach (var target in tagged) target.tag = "Target";
        var gizborn = Gizborn(new LevelObject[0]).GetComponent<LevelObject>();
        Cycle(gizborn);
        Assert.Equal(new[] { "Hit", "Work", "Work" }, tagged.Select(State));
        // The only Idle tagged target is now Hit and the other two are in Work, so a second
        // Processing request finds nothing acceptable and is expected to drop back to Idle.
        gizborn.CurrentStateName = "Processing";
        Assert.Equal("Idle", gizborn.CurrentStateName);
    }

    private TrebuchetTarget Hero(string state, bool notTarget = false)
    {
        var go = Lo(state, typeof(TrebuchetTarget), typeof(WorkerComponent), typeof(CapsuleCollider2D));
        // The collider starts disabled; the catch test expects it enabled on a caught hero and
        // disabled again once that hero is back in Idle.
        go.GetComponent<CapsuleCollider2D>().enabled = false;
        // In these tests a RunToTask hero is caught while heroes in Work, or with isNotTarget set,
        // are not; the trap prefab is expected as the caught hero's single child.
        return On<TrebuchetTarget>(go, "isNotTarget", notTarget, "states", new List<string> { "Idle", "RunToTask" },
            "capsuleCollider", go.GetComponent<CapsuleCollider2D>(), "trap", EngineHost.Prefab("Trap"));
    }

    /// <summary>
    /// A one-second charge, so Cycle's timing matches the Gizborn tests.
    /// </summary>
    private GizbornMechanismTrebuchet Trebuchet() => Lo<GizbornMechanismTrebuchet>("Idle", "_processingTime", 1f);

    [Fact]
    public void TrebuchetCatchesAFreeHeroAndCancelsItsTask()
    {
        UnityEngine.Random.InitState(2);
        var tree = Lo<WorkComponent>("Ready");
        var runner = Hero("RunToTask");
        var others = new[] { Hero("Work"), Hero("Idle", true) };
        // Clicking the Ready tree queues its chop task. After the catch both the worker's and the
        // tree's CurrentTask are expected to be null, so the task is cancelled on both sides.
        tree.gameObject.SendMessage("OnMouseDown");
        Cycle(Trebuchet());
        var collider = runner.GetComponent<CapsuleCollider2D>();
        Assert.Equal(("Catched", 1, true), (State(runner), runner.transform.childCount, collider.enabled));
        Assert.Equal((null, null), (runner.GetComponent<WorkerComponent>().CurrentTask, tree.CurrentTask));
        // The hero at Work and the one marked isNotTarget keep their states.
        Assert.Equal(new[] { "Work", "Idle" }, others.Select(State));
        runner.GetComponent<LevelObject>().CurrentStateName = "Idle";
        // Leaving the caught state for Idle disables the collider again.
        Assert.False(collider.enabled);
    }

    [Fact]
    public void TrebuchetNeedsTwoTargetsNotCountingOneNotToShootAndShootsEachInTurn()
    {
        var trebuchet = Trebuchet().GetComponent<LevelObject>();
        var heroes = new List<TrebuchetTarget> { Hero("RunToTask"), Hero("Idle", true) };
        // Of these two heroes, one is marked not to shoot, which leaves a single candidate: too
        // few, so Processing is refused.
        EngineHost.Frame();
        trebuchet.CurrentStateName = "Processing";
        Assert.Equal("Idle", trebuchet.CurrentStateName);
        // Two more Idle heroes make three candidates, enough for Processing to hold.
        heroes.AddRange(new[] { Hero("Idle"), Hero("Idle") });
        trebuchet.CurrentStateName = "Processing";
        Assert.Equal("Processing", trebuchet.CurrentStateName);
        // Starting the turn index at 2, near the end of the four-entry list, the shot from this
        // run and the one from Cycle are expected to catch two heroes with no exception recorded.
        Set(trebuchet.GetComponent<GizbornMechanismTrebuchet>(), "_currentTargetIndex", 2);
        Run(2.5f, 0.25f);
        Cycle(trebuchet);
        Assert.Equal((2, 0), (heroes.Count(hero => hero.IsCaught()), EngineHost.Exceptions));
    }

    private SpriteRenderer Worker()
    {
        var go = Lo("Idle", typeof(WorkerComponent), typeof(RunnerComponent), typeof(SpriteRenderer), typeof(ResourceIcon));
        // The renderer starts hidden; ResourceIcon is expected to enable it only while the worker
        // is offered a resource.
        go.GetComponent<SpriteRenderer>().enabled = false;
        return On<ResourceIcon>(go, "spriteRenderer", go.GetComponent<SpriteRenderer>()).GetComponent<SpriteRenderer>();
    }

    private (GameObject, LevelObject) TreeAndLamp(bool onStart)
    {
        var lamp = Lo<LevelObject>("On");
        var tree = Lo("Ready", typeof(WorkComponent), typeof(SoundForTask), typeof(SwitcherComponent));
        // With onStart true the sound waits for TaskInDequeued, heard a frame after the click once
        // workers exist. Otherwise TaskInQueued plays on the click itself.
        Set(tree.GetComponent<SoundForTask>(), "task", _chop, "audioData", new AudioData(),
            "eventType", onStart ? TaskManagerEventType.TaskInDequeued : TaskManagerEventType.TaskInQueued);
        // The switcher turns the lamp Off for the chop task, either on queueing or on start,
        // matching the sound setting.
        On<SwitcherComponent>(tree, "state", "Off", "turnOff", _chop, "whenTaskStarted", onStart, "targetObject", lamp);
        return (tree, lamp);
    }

    /// <summary>
    /// Counts AudioSource children of the audio manager, which the tests read as the number of
    /// sounds played so far.
    /// </summary>
    private static int Sounds => AudioManager.Instance.GetComponentsInChildren<AudioSource>().Length;

    /// <summary>
    /// A single wood value whose sprite array holds one sprite, the sprite the worker icon is
    /// expected to show.
    /// </summary>
    private readonly ResourceValue[] _wood = { new ResourceValue { Resource = Asset<Resource>("Wood", "_sprite", new[] { new Sprite() }) } };

    [Fact]
    public void AClickSoundsSwitchesAndShowsTheOfferUntilTheBackpackChanges()
    {
        var icon = Worker();
        var (tree, lamp) = TreeAndLamp(false);
        // With no worker waiting, the queue event alone gives one sound and turns the lamp Off at
        // once.
        tree.SendMessage("OnMouseDown");
        Assert.Equal((1, "Off"), (Sounds, lamp.CurrentStateName));
        EngineHost.Frame();
        // Offering wood for the Ready state shows the wood sprite on the worker's icon.
        tree.GetComponent<WorkComponent>().SetResourcesForWorker("Ready", _wood);
        Assert.Equal((true, _wood[0].Resource.Sprite[0]), (icon.enabled, icon.sprite));
        // Clearing the backpack hides the icon again.
        icon.GetComponent<RunnerComponent>().SetBackpack(null);
        Assert.False(icon.enabled);
    }

    [Fact]
    public void OnStartSettingsWaitForAWorkerAndOtherObjectsAreIgnored()
    {
        var (tree, lamp) = TreeAndLamp(true);
        var (icon, otherIcon) = (Worker(), Worker());
        tree.SendMessage("OnMouseDown");
        // In start mode the click alone plays nothing and leaves the lamp On.
        Assert.Equal((0, "On"), (Sounds, lamp.CurrentStateName));
        EngineHost.Frame();
        // One frame later, with workers present, the start event has fired: one sound and the lamp
        // Off.
        Assert.Equal((1, "Off"), (Sounds, lamp.CurrentStateName));
        lamp.CurrentStateName = "On";
        // The bush queues the same chop task. The sound count rises to two while the lamp stays
        // On, so the switcher reacts only to its own object's task.
        var bush = Lo<WorkComponent>("Ready");
        bush.gameObject.SendMessage("OnMouseDown");
        EngineHost.Frame();
        Assert.Equal((2, "On"), (Sounds, lamp.CurrentStateName));
        bush.SetResourcesForWorker("Ready", _wood);
        // The offer reaches only the worker on that object's task: the bush's wood lights
        // otherIcon, the tree's lights icon.
        Assert.Equal((false, true), (icon.enabled, otherIcon.enabled));
        tree.GetComponent<WorkComponent>().SetResourcesForWorker("Ready", _wood);
        otherIcon.GetComponent<RunnerComponent>().SetBackpack(null);
        Assert.Equal((true, false), (icon.enabled, otherIcon.enabled));
    }

    [Fact]
    public void AZoneHidesTheHeroAndEachPointTogglesLastingInvisibility()
    {
        var hero = Build("Hero", null, typeof(NavGraphAgent), typeof(HeroInvisibility), typeof(SpriteRenderer));
        var (body, icon, agent, flashlight) = (hero.GetComponent<SpriteRenderer>(), Make<SpriteRenderer>(), hero.GetComponent<NavGraphAgent>(), new Sprite());
        icon.transform.SetParent(hero.transform);
        // 2 is the base speed; the first invisibility point is expected to raise it to 10 and the
        // second to restore 2.
        agent.Speed = 2;
        On<HeroInvisibility>(hero, "flashLight", flashlight, "resourceIcon", icon);
        var (zone, point) = (Make<Collider2D>(), Make<Collider2D>());
        (zone.tag, point.tag) = ("Invisibility", "InvisibilityPoint");

        // Inside the zone the body is hidden and the icon shown; leaving the zone shows the body
        // again.
        hero.SendMessage("OnTriggerEnter2D", zone);
        Assert.Equal((false, true), (body.enabled, icon.enabled));
        hero.SendMessage("OnTriggerExit2D", zone);
        Assert.True(body.enabled);
        // The icon is switched off by hand so that the point's own effect on it can be seen.
        icon.enabled = false;
        // The first point turns on lasting invisibility: body hidden, flashlight sprite on the
        // icon, speed 10.
        hero.SendMessage("OnTriggerEnter2D", point);
        Assert.Equal((false, true, flashlight, 10f), (body.enabled, icon.enabled, icon.sprite, agent.Speed));
        // While that lasts, leaving a zone no longer shows the body.
        hero.SendMessage("OnTriggerEnter2D", zone);
        hero.SendMessage("OnTriggerExit2D", zone);
        Assert.False(body.enabled);
        // A second point toggles it off, restoring the body, clearing the icon sprite and
        // resetting the speed.
        hero.SendMessage("OnTriggerEnter2D", point);
        Assert.Equal((true, false, null, 2f), (body.enabled, icon.enabled, icon.sprite, agent.Speed));
    }

    private GameObject Sprited(string tag, params Type[] types)
    {
        // SpriteRenderer goes first in the component list, and every sprite starts on _original so
        // later swaps can be checked by reference.
        var go = Lo("Idle", types.Prepend(typeof(SpriteRenderer)).ToArray());
        (go.tag, go.GetComponent<SpriteRenderer>().material) = (tag, _original);
        return go;
    }

    private void AssertMaterials(Material material, IEnumerable<Component> group) =>
        Assert.All(group, m => Assert.Same(material, m.GetComponent<SpriteRenderer>().material));

    [Fact]
    public void AGroupIsHighlightedWhileItsAttractorHasTasks()
    {
        // Tags carry the role and the group number; On<LevelObject> activates each object with no
        // fields set.
        var group = new[] { "GuardGroup1", "AttractorObjectGroup1", "TrapGroup1", "AttractorObjectGroup2" }.Select(t => On<LevelObject>(Sprited(t))).ToList();
        Make<AttractorGuardTrapHighlight>("_groupIndex", 1, "_highlightMaterial", _glow);
        // An attractor of group 2 with tasks leaves group 1 on the original material.
        group[3].CurrentStateName = "Ready";
        AssertMaterials(_original, group);
        group[1].CurrentStateName = "Ready";
        // Once group 1's attractor is Ready, its guard, attractor and trap switch to glow;
        // group[3] belongs to group 2 and is left out of the check.
        AssertMaterials(_glow, group.Take(3));
        group[1].CurrentStateName = "Idle";
        AssertMaterials(_original, group);
    }

    private LevelObject Chest()
    {
        var go = Sprited("Chest", typeof(AdvancedHighlight));
        // The chest's own renderer serves as _boundingRenderer.
        return On<AdvancedHighlight>(go, "_highlightMaterial", _glow, "_advancedMaterial", _advanced, "_boundingRenderer", go.GetComponent<SpriteRenderer>())
            .GetComponent<LevelObject>();
    }

    [Fact]
    public void AdvancedHighlightsSweepAfterAWaitAtMostFourAtOnce()
    {
        var chests = Enumerable.Range(0, 5).Select(_ => Chest()).ToArray();
        foreach (var chest in chests) chest.CurrentStateName = "Ready";
        // Entering Ready switches every chest to the advanced material at once.
        AssertMaterials(_advanced, chests);
        Run(4, 1);
        // No glow has begun four seconds in.
        Assert.Equal(0, AdvancedHighlight.ConcurrentGlows);
        Run(26, 1);
        // Thirty seconds in, four of the five chests glow together, so concurrent glows are capped
        // at four.
        Assert.Equal(4, AdvancedHighlight.ConcurrentGlows);
        foreach (var chest in chests) chest.CurrentStateName = "Idle";
        // Leaving Ready drops the count straight to zero.
        Assert.Equal(0, AdvancedHighlight.ConcurrentGlows);
        Run(60, 1);
        // After a further sixty seconds every chest is back on _original.
        AssertMaterials(_original, chests);
    }

    [Fact]
    public void BlockedPathDotsAreFreeCrossThenBlockedAndGoBackUnlessANewShowCancels()
    {
        Make<Camera>().tag = "MainCamera";
        // Home at 0 in a row of points at -5, 0, 2 and 4, the edge 2-4 blocked; the work's waypoints at the ends.
        var points = new[] { -5, 0, 2, 4 }.Select(x => Make<NavGraphPoint>()).ToArray();
        // Positions come in a second pass from the same x values, since the Select above only
        // creates the points.
        for (var i = 0; i < 4; i++) points[i].transform.position = new Vector3(new[] { -5, 0, 2, 4 }[i], 0);
        // Edges join neighbours 0-1, 1-2 and 2-3; only i == 3, the edge from 2 to 4, is blocked.
        // Each edge is registered on both of its ends.
        foreach (var edge in Enumerable.Range(1, 3).Select(i => new NavGraphEdge { A = points[i - 1], B = points[i], Blocked = i == 3 }))
        {
            edge.A.AffectedEdges.Add(edge);
            edge.B.AffectedEdges.Add(edge);
        }
        // The icons are cachable prefabs, so dots can be counted through CachablePrefab children
        // and later found back in PrefabsCache.
        GameObject Icon(string name) => EngineHost.Prefab(name, typeof(CachablePrefab));
        var drawer = Make<BlockedPathDrawer>("_blockedIcon", Icon("Blocked"), "_crossIcon", Icon("Cross"), "_freeIcon", Icon("Free"));
        // The work's waypoints are the two ends, at -5 and 4; home is the point at 0.
        var (work, home) = (Make<WorkComponent>("_waypoints", new List<NavGraphPoint> { points[0], points[3] }), points[1]);
        CachablePrefab[] Dots() => drawer.GetComponentsInChildren<CachablePrefab>();
        drawer.Show(work, home);
        EngineHost.Frames(8);
        var dots = Dots();
        // Dots run every half unit from 0.5 to 4: those at 0.5 to 2 lie on free edges, the one at
        // 2.5 is the cross, and 3 to 4 lie on the blocked edge, giving FFFFCBBB.
        Assert.Equal("FFFFCBBB", string.Concat(dots.Select(d => d.name[0])));
        for (var i = 0; i < 8; i++)
            Assert.True(Vector3.Distance(Camera.main.WorldToScreenPoint(new Vector3(i * 0.5f + 0.5f, 0)), dots[i].transform.position) < 0.01f);
        var left = new List<int>();
        for (var i = 0; i < 30; i++, EngineHost.Frame()) left.Add(Dots().Length);
        // Distinct keeps first-seen order, so the dots are expected to disappear one at a time,
        // from 8 down to 0, over the 30 frames.
        Assert.Equal(new[] { 8, 7, 6, 5, 4, 3, 2, 1, 0 }, left.Distinct());
        // The eight dots have been returned to the prefab cache.
        Assert.Equal(8, PrefabsCache.Instance.transform.childCount);
        drawer.Show(work, home);
        EngineHost.Frames(3);
        // Calling Show again three frames into a run cancels the earlier dots; right after, a
        // single dot is expected.
        drawer.Show(work, home);
        Assert.Single(Dots());
    }
}
