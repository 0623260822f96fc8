/*
 * Checks each job against a DemoScene that is built fresh for every test. The constructor points
 * PLAYERPREFS_FILE at a deleted temp file, redirects Console to a StringWriter, and starts a scene
 * and lets it settle. Dispose unloads the host and restores the console. Tests drive the scene
 * through text commands and direct Host.Frame calls, then assert on scene state and on the lines
 * counted in the captured output. Console redirection, the environment variable and the static
 * Host are shared by the whole process, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DiceSuite;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of shared/JOBS.md, each through the scene that example/ builds and the commands a
/// player would type.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Temp path reserved for this test instance and passed to the scene through the
    /// PLAYERPREFS_FILE environment variable; it is deleted in the constructor and again in
    /// Dispose.
    /// </summary>
    readonly string prefs = Path.GetTempFileName();
    /// <summary>
    /// Collects everything written to Console during the test; Count reads it, and the Sounds test
    /// clears it so only later lines are compared.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// The original Console.Out, kept so Dispose can put it back.
    /// </summary>
    readonly TextWriter console = Console.Out;
    /// <summary>
    /// Replaced by Restart, so helpers always read the current scene.
    /// </summary>
    DemoScene scene;

    public JobTests()
    {
        // Removing the file GetTempFileName created means the first start finds no stored
        // settings.
        File.Delete(prefs);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        Console.SetOut(output);
        // Started after the redirect, so lines printed while the scene settles, such as sound
        // CanToss, are counted.
        scene = Start();
    }

    public void Dispose()
    {
        // Host is static, so the scene is unloaded here before the next test builds its own.
        Host.Unload();
        Console.SetOut(console);
        File.Delete(prefs);
    }

    /// <summary>
    /// Runs the new scene until settled, so every test begins with the dice at rest.
    /// </summary>
    static DemoScene Start(bool gather = false)
    {
        var started = new DemoScene(gather);
        started.RunUntilSettled();
        return started;
    }

    /// <summary>
    /// The preferences file is kept across the restart, which lets the save tests see settings from
    /// the previous start.
    /// </summary>
    void Restart(bool gather = false)
    {
        Host.Unload();
        scene = Start(gather);
    }

    /// <summary>
    /// A line matches if it equals the given line after trailing whitespace is trimmed, which drops
    /// a Windows \r, or if it starts with the line plus a space; so "RollStarted 3" counts for
    /// RollStarted but "RollStartedX" does not.
    /// </summary>
    int Count(string line) { return output.ToString().Split('\n').Count(l => l.TrimEnd() == line || l.StartsWith(line + " ")); }

    static int TopFace(Die die)
    {
        // Each face's local side vector is rotated into world space, and the face whose vector
        // points up (y above 0.99) is chosen. Single throws if no face or more than one face
        // passes, so a die resting on an edge fails.
        return Enumerable.Range(1, 6).Single(n => (die.transform.rotation * DemoScene.FaceSides[n - 1]).y > 0.99f);
    }

    static bool Near(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 1e-3f; }

    /// <summary>
    /// One frame of a touch that begins on the die.
    /// </summary>
    void Tap(Die die)
    {
        // Uses the die's centre projected to the screen, the same pixel that At formats for the
        // tap command.
        Vector3 screen = scene.Camera.WorldToScreenPoint(die.transform.position);
        // The touch lasts one frame; no Ended phase follows.
        Host.Frame(new Touch { phase = TouchPhase.Began, position = new Vector2(screen.x, screen.y) });
    }

    string At(Die die)
    {
        Vector3 screen = scene.Camera.WorldToScreenPoint(die.transform.position);
        // The pixel is truncated to whole numbers for the command text, e.g. 412.7, 300.2 becomes
        // "412 300".
        return (int)screen.x + " " + (int)screen.y;
    }

    /// <summary>
    /// Dice are matched by colour reference, so OfColor(0) is the first entry of scene.Colors.
    /// </summary>
    Die[] OfColor(int color) { return scene.Dice.Where(d => d.color == scene.Colors[color]).ToArray(); }

    /// <summary>
    /// Taps a die and checks, when RollFinished fires, that each die reports the face on its top.
    /// </summary>
    void RollAndCheckTopFaces()
    {
        var wrong = new List<string>();
        // Mismatching die names are collected rather than asserted inside the handler, so a
        // failure surfaces in Assert.Empty after the command returns.
        scene.Manager.RollFinished += () => wrong.AddRange(scene.Dice.Where(d => d.LandedOn != TopFace(d)).Select(d => d.name));
        // The tap command must run until the roll finishes, because exactly one RollFinished is
        // expected right after it.
        scene.Command("tap " + At(scene.Dice.First()));
        Assert.Equal(1, Count("RollFinished"));
        Assert.Empty(wrong);
        Assert.True(scene.Settled);
    }

    [Fact]
    public void Start_PlacesTheBoxFromTheCameraAndBringsEveryDieHome()
    {
        Assert.True(Near(new Vector3(-10, 10, 0), scene.Walls[0].transform.position));
        Assert.True(Near(new Vector3(0, 10, -6), scene.Walls[3].transform.position));
        Assert.Equal(1f, scene.Floor.transform.position.y, 3);
        Assert.True(scene.Manager.gameObject.activeSelf);
        // Colours 0 to 2 start with five dice and colour 3 with three, 18 in all, which matches
        // CurrentDice.Count in the Results test.
        Assert.Equal(new[] { 5, 5, 5, 3 }, Enumerable.Range(0, 4).Select(c => OfColor(c).Length));
        // Every die must sit within 0.01 of one of its colour's home spots.
        Assert.All(scene.Dice, d => Assert.Contains(d.color.PositionVectors.vectors, spot => Vector3.Distance(spot, d.transform.position) < 0.01f));
        Assert.True(scene.Manager.CanToss);
        Assert.Equal(1, Count("sound CanToss"));
    }

    [Fact]
    public void Tap_OnADieRollsEveryDie_MissesTheMenuAndMovingDiceAreRefused()
    {
        scene.Command("tap 100 100");
        // A menu area this large is expected to cover the die's pixel, so that tap is taken by the
        // menu and, like the miss before it, starts no roll.
        EventSystem.current.menuArea = new Rect(0, 0, 1000, 600);
        scene.Command("tap " + At(scene.Dice.First()));
        Assert.Equal(0, Count("RollStarted"));

        // Shrinking the menu to a strip starting at x 880 frees the die's pixel again.
        EventSystem.current.menuArea = new Rect(880, 0, 120, 600);
        scene.Command("tap " + At(scene.Dice.First()));
        Assert.Equal(1, Count("RollStarted"));
        Assert.All(scene.Dice, d => Assert.InRange(d.LandedOn, 1, 6));

        // This tap starts the second roll, and frames run until its RollFinished arrives or 3000
        // frames pass. The tap after it hits dice that are still moving, so it only sets FastGroup
        // and RollStarted stays at 2.
        Tap(scene.Dice.First());
        for (int frame = 0; frame < 3000 && Count("RollFinished") < 2; frame++)
        {
            Host.Frame();
        }
        Assert.False(scene.Manager.FastGroup);
        Tap(scene.Dice.First());
        Assert.True(scene.Manager.FastGroup);
        Assert.Equal(2, Count("RollStarted"));
    }

    [Fact]
    public void Glow_DiceLandOnTheirTopFace_AndOnlyThatFaceIsLit()
    {
        RollAndCheckTopFaces();
        // Only the glow mesh at index LandedOn-1 may be enabled; e.g. a die on 4 lights meshes[3]
        // alone.
        Assert.All(scene.Dice, d => Assert.Equal(new[] { d.LandedOn - 1 }, Enumerable.Range(0, 6).Where(i => d.dieGlow.meshes[i].enabled)));

        // A tray below y 0 still lights the top face.
        Die die = scene.Dice.First();
        // Takes the next face round 1 to 6 so the lit face must change; a 6 gives 1.
        int face = die.LandedOn % 6 + 1;
        die.transform.position = new Vector3(0, -10, 0);
        die.transform.rotation = die.color.RotationVectors.GetFinishedRotation(face);
        // Invoking the die's RollStarted delegate, after it is placed far below y 0 and turned to
        // the face, makes it clear and find its face again; the two frames give it time to light
        // it.
        die.RollStarted();
        Host.Frame();
        Host.Frame();
        Assert.Equal(new[] { face - 1 }, Enumerable.Range(0, 6).Where(i => die.dieGlow.meshes[i].enabled));
    }

    [Fact]
    public void Triggers_TheSensorOnTheFloorReportsTheTopFace()
    {
        scene.Command("toggle triggers");
        // The toggle must show in ForceUseTriggersForLanding before the same landing check runs.
        Assert.True(scene.Manager.ForceUseTriggersForLanding);
        RollAndCheckTopFaces();
    }

    [Fact]
    public void Triggers_ADieWhoseSensorsReportNothingIsThrownAgain()
    {
        scene.Command("toggle triggers");
        Die die = scene.Dice.First();
        // Sensors is a non-public field, so it is read by reflection; every trigger radius is set
        // to 0 so no sensor can report a face.
        var sensors = (List<DieTrigger>)typeof(Die).GetField("Sensors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(die);
        sensors.ForEach(sensor => sensor.trigger.radius = 0);
        int throws = 0;
        // Counts every throw of this die, the first one included.
        die.RollStarted += () => throws++;
        Tap(die);
        for (int i = 0; i < 500; i++)
        {
            Host.Frame();
        }
        // More than one throw and a face of -1 show the die is thrown again instead of being given
        // a result.
        Assert.True(throws > 1);
        Assert.Equal(-1, die.LandedOn);
    }

    [Fact]
    public void Results_FireOnceWithEachColoursFaces_NullBeforeALanding_LandingsOutsideARollIgnored()
    {
        // Before any landing the per-colour result is null.
        Assert.Null(scene.Manager.GetLandedOnByColor(scene.Colors[0]));
        scene.Command("tap " + At(scene.Dice.First()));
        Assert.Equal(1, Count("RollFinished"));
        for (int c = 0; c < 4; c++)
        {
            // Both sides are sorted, since the manager's order of faces need not match the scene's
            // order of dice.
            Assert.Equal(OfColor(c).Select(d => d.LandedOn).OrderBy(f => f), scene.Manager.GetLandedOnByColor(scene.Colors[c]).OrderBy(f => f));
        }
        // A landing reported after the roll has finished must not change CurrentDice, which stays
        // at all 18 dice.
        scene.Manager.LandedOn(scene.Dice.First(), 3);
        Assert.Equal(18, scene.Manager.CurrentDice.Count);
    }

    [Fact]
    public void ReturnHome_SortsEachColourByFaceOnItsSpotsShowingTheFace_ThenDiceCanBeThrownAgain()
    {
        scene.Command("tap " + At(scene.Dice.First()));
        for (int c = 0; c < 4; c++)
        {
            // Dice are ordered by the index of the spot they sit on. A die on no spot gets -1 and
            // sorts first, and the next assert then fails for it.
            Vector3[] spots = scene.Colors[c].PositionVectors.vectors;
            // A die that lands within 0.1 of its spot counts as home where it is.
            Die[] dice = OfColor(c).OrderBy(d => Array.FindIndex(spots, s => Vector3.Distance(s, d.transform.position) <= 0.1f)).ToArray();
            Assert.DoesNotContain(dice, d => Vector3.Distance(d.transform.position, spots[Array.IndexOf(dice, d)]) > 0.1f);
            // Faces must not decrease along the spots, e.g. 1,2,2,5,6.
            Assert.Equal(dice.Select(d => d.LandedOn).OrderBy(f => f), dice.Select(d => d.LandedOn));
            Assert.All(dice, d => Assert.Equal(d.LandedOn, TopFace(d)));
        }
        // One AllHome comes from the start and one from this roll.
        Assert.Equal(2, Count("AllHome"));
        scene.Command("tap " + At(scene.Dice.First()));
        Assert.Equal(2, Count("RollFinished"));
    }

    [Fact]
    public void ReturnHome_AllAtOnceBringsTheColoursHomeTogether()
    {
        // Holds, in order, the first RollFinished, first AllHome, second RollFinished and second
        // AllHome times, each read from Time.time as its event fires.
        var times = new List<float>();
        scene.Manager.RollFinished += () => times.Add(Time.time);
        scene.Manager.AllHome += () => times.Add(Time.time);
        scene.Command("tap " + At(scene.Dice.First()));
        scene.Command("toggle allatonce");
        scene.Command("tap " + At(scene.Dice.First()));
        // All-at-once homing must take under half the one-by-one homing time; e.g. 4 s one by one
        // allows under 2 s. The message lists all four times.
        Assert.True(times[3] - times[2] < (times[1] - times[0]) / 2, string.Join(" ", times));
    }

    [Fact]
    public void DiceCounts_FewerGoToTheExitAndVanish_MoreComeHome_CappedAtTheLimit_RefusedWhileMoving()
    {
        scene.Command("slider white 2");
        Assert.Equal(2, OfColor(0).Length);
        scene.Command("slider white 4");
        Assert.Equal(4, OfColor(0).Length);
        // The four white dice must sit on the first four home spots.
        Assert.All(OfColor(0), d => Assert.Contains(scene.Colors[0].PositionVectors.vectors.Take(4), s => Vector3.Distance(s, d.transform.position) < 0.01f));
        // Black is capped at 3 dice, its limit, as LimitDieValue also shows.
        scene.Command("slider black 5");
        Assert.Equal(3, OfColor(3).Length);

        // While the dice roll, AssignDice returns false and a slider change leaves red at 5.
        Tap(scene.Dice.First());
        Assert.False(scene.Manager.AssignDice(new[] { 1, 1, 1, 1 }));
        scene.Command("slider red 1");
        Assert.Equal(5, OfColor(1).Length);
    }

    [Fact]
    public void Gather_ATouchOnADiePullsTheDiceToTheFinger_LiftingItThrows()
    {
        Restart(gather: true);
        // A drag that starts off every die neither gathers nor throws.
        scene.Command("drag 100 100 500 300");
        Assert.Equal(0, Count("RollStarted"));

        // The finger at pixel 250,300 is above world point -5,0 and pulls at GatherDistance 4.
        Func<double> meanDistance = () => scene.Dice.Average(d => Vector3.Distance(d.transform.position, new Vector3(-5, 4, 0)));
        double before = meanDistance();
        Tap(scene.Dice.First());
        for (int i = 0; i < 50; i++)
        {
            // Holding the touch at the same pixel for 50 frames must close at least 30% of the
            // mean distance without starting a roll.
            Host.Frame(new Touch { phase = TouchPhase.Moved, position = new Vector2(250, 300) });
        }
        Assert.InRange(meanDistance(), 0, before * 0.7);
        Assert.Equal(0, Count("RollStarted"));
        // Lifting the finger throws; RunUntilSettled then lets that roll finish.
        Host.Frame(new Touch { phase = TouchPhase.Ended, position = new Vector2(250, 300) });
        scene.RunUntilSettled();
        Assert.Equal(1, Count("RollFinished"));
    }

    [Fact]
    public void Sounds_PlayOnlyWhileDiceMove_AtMostOneAPause_NotWhenUnknownOrAllCopiesPlay()
    {
        // The start has already printed DiePull lines; the output is cleared so only the lines
        // below are compared.
        Assert.True(Count("sound DiePull") > 0);
        output.GetStringBuilder().Clear();
        scene.Audio.PlaySound("DieHit");
        // AlwaysPlayDieAudio allows sounds without moving dice, but an unknown name still prints
        // nothing.
        scene.Audio.AlwaysPlayDieAudio = true;
        scene.Audio.PlaySound("Unknown");
        // Six requests over three rounds yield only two lines: at most one per three-frame pause,
        // and none while every copy is still playing.
        for (int i = 0; i < 3; i++)
        {
            scene.Audio.PlaySound("DieHit");
            scene.Audio.PlaySound("DieHit");
            Host.Frame();
            Host.Frame();
            Host.Frame();
        }
        // \r is removed so the comparison holds for either line ending.
        Assert.Equal("sound DieHit\nsound DieHit\n", output.ToString().Replace("\r", ""));
    }

    [Fact]
    public void CollisionEvents_ADieHittingAWallRaisesItsEvents_UnlessIgnored()
    {
        int hits = 0;
        scene.Walls[0].OnCollisionEvents.AddListener(() => hits++);
        // Wall 1 ignores collision enter, so its listener adding 100 must stay silent; a total of
        // exactly 1 means only wall 0 reported.
        scene.Walls[1].IgnoreOnCollisionEnter = true;
        scene.Walls[1].OnCollisionEvents.AddListener(() => hits += 100);
        // The leftmost and rightmost red dice are handed to physics and thrown in opposite
        // directions along x; wait 2 gives them time to reach the walls.
        Die[] dice = OfColor(1).OrderBy(d => d.transform.position.x).ToArray();
        dice[0].rb.isKinematic = false;
        dice[0].rb.velocity = new Vector3(-15, 5, 0);
        dice[4].rb.isKinematic = false;
        dice[4].rb.velocity = new Vector3(15, 5, 0);
        scene.Command("wait 2");
        Assert.Equal(1, hits);
    }

    [Fact]
    public void Menu_CountLabelsSettingsMenuAndQuit()
    {
        scene.Command("slider white 3");
        Assert.Equal("3", scene.Counters[0].Count.text);
        Vector3 layout = scene.Menu.SettingsMenu.transform.position;
        // The first settings command moves the menu to the origin, and the second returns it to
        // its laid-out position.
        scene.Command("settings");
        Assert.True(Near(Vector3.zero, scene.Menu.SettingsMenu.transform.position));
        scene.Command("settings");
        Assert.True(Near(layout, scene.Menu.SettingsMenu.transform.position));
        // The quit command returns false and sets Host.Quitting.
        Assert.False(scene.Command("quit"));
        Assert.True(Host.Quitting);
    }

    [Fact]
    public void PostProcessingAndShadows_FlipAndAreRestoredOnTheNextStart()
    {
        scene.Command("toggle shadows");
        var data = scene.Camera.GetUniversalAdditionalCameraData();
        // Turning shadows off must leave post-processing on.
        Assert.False(data.renderShadows);
        Assert.True(data.renderPostProcessing);
        // The flipped settings must come back from the saved preferences after the restart.
        Restart();
        data = scene.Camera.GetUniversalAdditionalCameraData();
        Assert.False(data.renderShadows);
        Assert.True(data.renderPostProcessing);
        scene.Command("toggle shadows");
        scene.Command("toggle postprocessing");
        Restart();
        Assert.True(scene.Camera.GetUniversalAdditionalCameraData().renderShadows);
        Assert.False(scene.Camera.GetUniversalAdditionalCameraData().renderPostProcessing);
    }

    [Fact]
    public void AntiAliasing_MapsTheSliderToMsaa_ShowsAndSavesIt()
    {
        // Slider values map to MSAA: 1 is 2x, 2 is 4x, 3 is 8x and 5 is 0. The label shows the
        // sample count followed by x.
        foreach (var (value, msaa) in new[] { (1, 2), (3, 8), (5, 0), (2, 4) })
        {
            scene.Command("slider aa " + value);
            Assert.Equal(msaa, UniversalRenderPipeline.asset.msaaSampleCount);
            Assert.Equal(msaa + "x", scene.Menu.AAValue.text);
        }
        // The asset is reset before restarting, so only the saved slider value 2 can bring back
        // 4x.
        UniversalRenderPipeline.asset.msaaSampleCount = 0;
        Restart();
        Assert.Equal(2f, scene.Sliders["aa"].value);
        Assert.Equal(4, UniversalRenderPipeline.asset.msaaSampleCount);
    }

    [Fact]
    public void VectorGeneration_StoresHomeSpotsAndAFaceIndexedRotation()
    {
        Assert.True(Near(new Vector3(-4, 2.5f, 3), scene.Colors[0].PositionVectors.vectors[0]));
        // Rotations are indexed by face, so index 0 is unused and zero, and index n holds Euler
        // angles that turn face n up.
        Vector3[] rotations = scene.Colors[0].RotationVectors.rotationVectors.vectors;
        Assert.True(Near(Vector3.zero, rotations[0]));
        for (int n = 1; n <= 6; n++)
        {
            Assert.True((Quaternion.Euler(rotations[n]) * DemoScene.FaceSides[n - 1]).y > 0.99f);
        }
    }

    [Fact]
    public void LimitDieValue_CapsAtTheLimitOrTheSpotCount_AndFloorsAtZero()
    {
        // Black caps at its limit of 3 and white at its 5 spots; a negative value becomes 0, and
        // values within range pass through.
        Assert.Equal(3, scene.Colors[3].LimitDieValue(4));
        Assert.Equal(5, scene.Colors[0].LimitDieValue(9));
        Assert.Equal(0, scene.Colors[0].LimitDieValue(-1));
        Assert.Equal(2, scene.Colors[3].LimitDieValue(2));
    }
}
