// The example host plays the game's and BepInEx's part: it loads the plugin as BepInEx does, builds
// what the game has in each scene, and runs a frame after each line read from standard input: a
// host action, "scene NAME" or "look PITCH YAW", or else a line for the game's console.
using System.Linq;
using Scrapheads;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Console = GameConsole.Console;

public static class Host
{
    static NewMovement player;
    static CameraController camera;
    static EndlessGrid grid;
    static SpawnMenu menu;

    public static void Start()
    {
        // The console is added first, so its Awake, sent inside AddComponent, has already set
        // MonoSingleton<Console>.Instance when the plugin's component is added; DontDestroyOnLoad
        // keeps both alive through every later UnloadScene.
        Object.DontDestroyOnLoad(new GameObject("Console").AddComponent<Console>().gameObject);
        Object.DontDestroyOnLoad(new GameObject("BepInEx_Manager").AddComponent<MainCode>().gameObject);
        // Going through Run gives the first scene a frame as well, which sends Start and the first
        // updates.
        Run("scene Main Menu");
    }

    static void LoadScene(string name)
    {
        // Destroys every root object not marked persistent, with its children, before the new
        // scene's objects are built.
        Engine.UnloadScene();
        SceneHelper.CurrentScene = name;
        new GameObject("HUD").AddComponent<HudMessageReceiver>();
        if (name == "Main Menu")
            return;
        player = new GameObject("Player").AddComponent<NewMovement>();
        camera = new GameObject("Main Camera").AddComponent<CameraController>();
        // The parent is set first and the local offset after, so with the player at the origin the
        // camera sits at world (0, 1.5, 0).
        camera.transform.parent = player.transform;
        camera.transform.localPosition = new Vector3(0, 1.5f, 0);
        if (name == "Endless")
            grid = new GameObject("Grid").AddComponent<EndlessGrid>();
        else
        {
            menu = new GameObject("Spawn Menu").AddComponent<SpawnMenu>();
            // A beam of the game's own, which the plugin's patches leave to the game.
            var prefab = Addressables.LoadAssetAsync<GameObject>("Assets/Prefabs/Unused/BeamgunBeam.prefab").WaitForCompletion();
            // Instantiate names the copy "BeamgunBeam(Clone)"; renaming it makes its log lines
            // read "Turret beam" instead of the clone name.
            Object.Instantiate(prefab, new Vector3(10, 1, 0), Quaternion.identity).name = "Turret beam";
        }
    }

    public static void Run(string line)
    {
        var words = line.Split(' ');
        // Substring(6) takes everything after "scene ", so a name with spaces such as "Main Menu"
        // stays whole. An empty line goes to the console, which ignores it, and still runs a
        // frame.
        if (words[0] == "scene")
            LoadScene(line.Substring(6));
        else if (words[0] == "look")
        {
            // Yaw turns the whole player about y and pitch tilts only the camera: "look 60 90"
            // faces +x and looks 60 degrees down.
            player.transform.rotation = Quaternion.Euler(0, float.Parse(words[2]));
            camera.transform.localRotation = Quaternion.Euler(float.Parse(words[1]), 0);
        }
        else
            MonoSingleton<Console>.Instance.ProcessInput(line);
        Engine.Frame();
        // Objects destroyed during the frame test false and are skipped, and Skip(1) leaves the
        // Transform out of the printed component list.
        foreach (var gameObject in Engine.appeared.Where(gameObject => gameObject))
        {
            var enemy = gameObject.GetComponent<EnemyIdentifier>();
            var beam = gameObject.GetComponent<BeamgunBeam>();
            System.Console.WriteLine($"+ {gameObject.name} at {gameObject.transform.position} [{string.Join(", ", gameObject.GetComponents<Component>().Skip(1).Select(component => component.GetType().Name))}]"
                + (enemy ? " ignoredByEnemies=" + enemy.ignoredByEnemies : "") + (beam ? " beamWidth=" + beam.beamWidth : ""));
        }
        Engine.appeared.Clear();
        if (words[0] == "look" && MainCode.bgbeam)
            System.Console.WriteLine("beam hit point: " + MainCode.bgbeam.hitPosition);
        // grid and menu still hold the last scene's objects, but UnloadScene destroyed those and
        // they test false, so only objects built for the current scene are printed.
        if (words[0] == "scene" && grid)
            System.Console.WriteLine($"arena: projectile {string.Join(", ", grid.prefabs.projectileEnemies.Select(enemy => enemy.name))}; melee {string.Join(", ", grid.prefabs.meleeEnemies.Select(enemy => enemy.name))}");
        if (words[0] == "scene" && menu)
            System.Console.WriteLine("spawn menu: " + string.Join(", ", menu.objects.enemies.Select(enemy => enemy.name)));
    }

    static void Main()
    {
        Start();
        for (string line; (line = System.Console.ReadLine()) != null;)
            Run(line);
    }
}
