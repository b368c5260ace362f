/*
 * Drives the plugin end to end through the example host and checks what it does in the game's
 * scenes. Each test feeds lines to Host.Run or to the console, captures standard output, and
 * asserts on the printed lines, on scene objects, or on MainCode's statics such as bgbeam and
 * tcbundle. The static constructor starts the host before the first test, so the Main Menu scene
 * and the registered commands exist from the start. Tests load the scenes they need themselves.
 * The tests that swap the bundle or flip the toggle set them back afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using Scrapheads;
using UnityEngine;
using Xunit;
using Console = GameConsole.Console;

// Harmony patches once per process and the plugin keeps its state in statics, so all tests share one
// host, started once, and run one at a time in this class.
public class PluginTests
{
    static PluginTests() => Host.Start();

    /// <summary>
    /// Output is restored in finally, so an action that throws cannot leave later output
    /// redirected.
    /// </summary>
    static string Capture(Action action)
    {
        var output = new StringWriter();
        var standardOutput = System.Console.Out;
        System.Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(standardOutput);
        }
        return output.ToString();
    }

    // Each line goes to the host as the example reads it, and a frame runs after it.
    static string[] Run(params string[] lines) => Capture(() => Array.ForEach(lines, Host.Run)).Split(Environment.NewLine);

    static GameObject Spawn(string command)
    {
        // Clearing first leaves in appeared only what the command creates. The command runs
        // without a frame, and exactly one new scene GameObject must appear.
        Engine.appeared.Clear();
        MonoSingleton<Console>.Instance.ProcessInput(command);
        return Assert.Single(Engine.appeared);
    }

    // Each axis of actual lies within tolerance of expected.
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.001f)
    {
        var difference = actual - expected;
        Assert.True(Math.Abs(difference.x) <= tolerance && Math.Abs(difference.y) <= tolerance && Math.Abs(difference.z) <= tolerance, actual + " is not near " + expected);
    }

    [Fact]
    public void LoadRegistersTheCommandsAndTheBundle()
    {
        // Keys are compared in order, which for this Dictionary, with nothing removed, is the
        // order of registration.
        Assert.Equal(new[] { "scrapheads-toggle-forcenoignore", "scrapheads-make-sh156", "scrapheads-make-sh156-2", "scrapheads-make-scrappequin", "scrapheads-make-filthmach" }, MonoSingleton<Console>.Instance.commands.Keys);
        Assert.Equal(11, MainCode.tcbundle.GetAllAssetNames().Length);
    }

    [Fact]
    public void MainMenuWarnsOnlyWhileTheBundleIsMissing()
    {
        var bundle = MainCode.tcbundle;
        typeof(MainCode).GetField("candoshit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        MainCode.tcbundle = null;
        // The empty line runs a second frame under the missing bundle; after the bundle is
        // restored, two more frames must print no HUD line.
        var missing = Run("scene Main Menu", "");
        MainCode.tcbundle = bundle;
        var found = Run("", "");
        Assert.Contains("HUD: Scrapheads mod failed to load.\r", missing);
        Assert.DoesNotContain(found, line => line.StartsWith("HUD:"));
    }

    [Fact]
    public void EachLevelGetsANewHiddenMarkedBeamOnTheCamera()
    {
        Run("scene Level 0-1");
        var beam = MainCode.bgbeam;
        Assert.Same(MonoSingleton<CameraController>.Instance.transform, beam.transform.parent);
        // The player stands at the origin and the camera 1.5 above it, so a beam at the camera's
        // own position has world (0, 1.5, 0).
        Assert.Equal(new Vector3(0, 1.5f, 0), beam.transform.position);
        Assert.Equal(0f, beam.beamWidth);
        Assert.True(beam.GetComponent<BeamID>());
        Run("scene Level 0-2");
        // The new level must leave bgbeam pointing at a live object that differs from the previous
        // level's beam.
        Assert.True(MainCode.bgbeam && MainCode.bgbeam != beam);
    }

    [Fact]
    public void BeamHitsTheFloorOrEndsAHundredUnitsAhead()
    {
        Run("scene Level 0-1", "look 60 90");
        // From (0, 1.5, 0), facing +x and pitched 60 degrees down, the stub floor y = 0 is met 1.5
        // / tan 60° ≈ 0.866 ahead, at (0.866, 0, 0), and the floor normal points up.
        Near(new Vector3(0.866f, 0, 0), MainCode.bgbeam.hitPosition);
        Near(new Vector3(0, 1, 0), MainCode.bgbeam.hitParticle.transform.forward);
        Run("look 0 0");
        // A level ray never meets the stub floor, so the hit point is 100 units straight ahead of
        // the camera.
        Near(new Vector3(0, 1.5f, 100), MainCode.bgbeam.hitPosition);
    }

    [Fact]
    public void SpawnCommandsPutTheirEnemyAtTheHitPoint()
    {
        Run("scene Level 0-1", "look 60 90");
        foreach (var (command, prefab, height) in new[] { ("sh156", "armedsentry", 0f), ("filthmach", "filth zombie", 0f), ("sh156-2", "sh156-2", 4f), ("scrappequin", "mannequin", 0f) })
        {
            var enemy = Spawn("scrapheads-make-" + command);
            Assert.Equal(prefab + "(Clone)", enemy.name);
            // sh156-2 must come 4 units above the hit point and the others at it, each within 0.5
            // on every axis.
            Near(MainCode.bgbeam.hitPosition + new Vector3(0, height, 0), enemy.transform.position, 0.5f);
            Assert.Equal(MonoSingleton<NewMovement>.Instance.transform.rotation, enemy.transform.rotation);
            Assert.True(enemy.GetComponent<EnemyIdentifier>().ignoredByEnemies);
        }
    }

    [Fact]
    public void ToggledEnemiesAreNotIgnored()
    {
        Assert.Contains("Log: forcenoignore set to True", Run("scene Level 0-1", "scrapheads-toggle-forcenoignore"));
        try
        {
            Assert.False(Spawn("scrapheads-make-sh156").GetComponent<EnemyIdentifier>().ignoredByEnemies);
        }
        finally
        {
            // Toggling back in finally restores the default, on which the other spawn test's
            // ignoredByEnemies check relies.
            Run("scrapheads-toggle-forcenoignore");
        }
    }

    [Fact]
    public void ArenaGetsItsEnemiesOnce()
    {
        const string arena = "arena: projectile GunnerData, SniperData, armedsentrydata, mannequindata; melee BruteData, CrawlerData, filthmachinedata";
        Assert.Contains(arena, Run("scene Endless"));
        // The grid uses the one shared GameAssets.prefabs, so a second visit would show duplicate
        // entries if the plugin added its enemies each time.
        Assert.Contains(arena, Run("scene Level 0-1", "scene Endless"));
    }

    [Fact]
    public void SpawnMenuGetsItsEntriesOnce()
    {
        const string menu = "spawn menu: Gunner, Brute, filthmachinespawnable, armedsentryspawnable, sentryquinspawnable";
        Assert.Contains(menu, Run("scene Level 0-1"));
        // SpawnMenu shares GameAssets.spawnables in the same way, so a second level would show
        // duplicate entries if any were added again.
        Assert.Contains(menu, Run("scene Level 0-2"));
    }

    [Fact]
    public void OnlyTheMarkedBeamSkipsTheGameUpdates()
    {
        var output = Run("scene Level 0-1", "");
        Assert.Contains("Log: Turret beam: the game's BeamgunBeam.Update ran", output);
        Assert.Contains("Log: Turret beam: the game's BeamgunBeam.FixedUpdate ran", output);
        // The turret is a plain copy of the game's beam and logs both updates; the plugin's copy
        // keeps the clone name, and no log line may carry it.
        Assert.DoesNotContain(output, line => line.StartsWith("Log: BeamgunBeam(Clone)"));
    }

    [Fact]
    public void FetchFromBundleAddsTheFolderOnlyWithAutofill()
    {
        var mannequin = MainCode.FetchFromBundle<GameObject>("assets/formods/scrapheads/scrappequin/mannequin.prefab");
        Assert.Equal("mannequin", mannequin.name);
        // The capital M still matches, because the stub bundle lowercases names on lookup.
        Assert.Same(mannequin, MainCode.FetchFromBundle<GameObject>("scrappequin/Mannequin.prefab", true));
        Assert.Null(MainCode.FetchFromBundle<GameObject>("scrappequin/mannequin.prefab"));
    }

    [Fact]
    public void SetLayerRecursiveReachesGrandchildren()
    {
        var family = new[] { new GameObject("root"), new GameObject("child"), new GameObject("grandchild") };
        family[1].transform.parent = family[0].transform;
        family[2].transform.parent = family[1].transform;
        MainCode.SetLayerRecursive(family[0], "Water");
        // "Water" is index 4 in the stub's NameToLayer table.
        Assert.All(family, member => Assert.Equal(4, member.layer));
    }

    [Fact]
    public void ShakeStaysNearTheOrigin()
    {
        var origin = new Vector3(1, 2, 3);
        // The result is random, so the check is repeated 100 times, and each axis must stay within
        // about 0.01 of the first argument.
        for (int i = 0; i < 100; i++)
            Near(origin, new MainCode().Shake(origin, origin + new Vector3(0.5f, -0.5f, 0), 1f), 0.0101f);
    }

    [Fact]
    public void LogTypesInfoWarningErrorAndNothing()
    {
        var output = Capture(() => { MainCode.Log("a", 1); MainCode.Log("b", 2); MainCode.Log("c", 3); MainCode.Log("d", 4); });
        Assert.Equal("Log: a\nWarning: b\nError: c\n", output);
    }
}
