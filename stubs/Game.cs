// Stand-in for the game that loads the plugin: only the classes and members that the plugin and the
// example host use. Its own logic is not rebuilt; the beam's messages that the plugin patches only
// log that they ran.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }
    public static T instance => Instance;
    protected void Awake() => Instance = (T)this;
}

public class HudMessageReceiver : MonoSingleton<HudMessageReceiver>
{
    /// <summary>
    /// Only the first text is printed, to standard output; the input, second text, delay and silent
    /// flag are ignored here.
    /// </summary>
    public void SendHudMessage(string newmessage, string newinput, string newmessage2, int delay, bool silent) => Console.WriteLine("HUD: " + newmessage);
}

public class CameraController : MonoSingleton<CameraController> { }

public class NewMovement : MonoSingleton<NewMovement> { }

public static class SceneHelper
{
    public static string CurrentScene { get; set; }
}

public class EnemyIdentifier : MonoBehaviour
{
    public bool ignoredByEnemies;
}

public enum LMD { EnemiesAndEnvironment, EnemiesEnvironmentAndPlayer }

public static class LayerMaskDefaults
{
    /// <summary>
    /// The mask's value is just the enum's number, not a bit per layer as Unity's LayerMask.value
    /// is; the stub's Raycast never reads it.
    /// </summary>
    public static LayerMask Get(LMD lmd) => new LayerMask { value = (int)lmd };
}

public class BeamgunBeam : MonoBehaviour
{
    public float beamWidth = 1f, beamCheckSpeed = 1f, playerDamageCooldown;
    public Vector3 hitPosition, fakeStartPoint;
    public LineRenderer line;
    public bool canHitPlayer;
    public GameObject hitParticle;

    void Update() => Debug.Log(name + ": the game's BeamgunBeam.Update ran");
    void FixedUpdate() => Debug.Log(name + ": the game's BeamgunBeam.FixedUpdate ran");
}

public class EndlessEnemy : ScriptableObject
{
    public GameObject prefab;
}

public class PrefabDatabase : ScriptableObject
{
    public EndlessEnemy[] projectileEnemies, meleeEnemies;
}

public class SpawnableObject : ScriptableObject { }

public class SpawnableObjectsDatabase : ScriptableObject
{
    public SpawnableObject[] enemies;
}

// The game's shared assets, one of each, that its scenes reference: a few of its own enemies.
static class GameAssets
{
    internal static readonly PrefabDatabase prefabs = new PrefabDatabase { projectileEnemies = Enemies("Gunner", "Sniper"), meleeEnemies = Enemies("Brute", "Crawler") };
    internal static readonly SpawnableObjectsDatabase spawnables = new SpawnableObjectsDatabase { enemies = new[] { new SpawnableObject { name = "Gunner" }, new SpawnableObject { name = "Brute" } } };

    static EndlessEnemy[] Enemies(params string[] names) => names.Select(name =>
    {
        var prefab = new GameObject(name, true);
        prefab.AddComponent<EnemyIdentifier>();
        return new EndlessEnemy { name = name + "Data", prefab = prefab };
    }).ToArray();
}

public class EndlessGrid : MonoBehaviour
{
    public PrefabDatabase prefabs = GameAssets.prefabs;
    void Start() { }
}

public class SpawnMenu : MonoBehaviour
{
    public SpawnableObjectsDatabase objects = GameAssets.spawnables;
    void Awake() { }
}

namespace GameConsole
{
    public interface ICommand
    {
        string Name { get; }
        string Description { get; }
        string Command { get; }
        void Execute(Console con, string[] args);
    }

    public class Console : MonoSingleton<Console>
    {
        public readonly Dictionary<string, ICommand> commands = new Dictionary<string, ICommand>();

        public void RegisterCommand(ICommand command) => commands[command.Command] = command;

        // Runs a line typed into the console: the first word names the command, the rest are its arguments.
        public void ProcessInput(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            if (!commands.TryGetValue(words[0], out var command))
                Debug.LogWarning("Unknown command: " + words[0]);
            else
                try
                {
                    command.Execute(this, words[1..]);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
        }
    }
}
