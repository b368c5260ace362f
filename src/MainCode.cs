using System;
using System.IO;
using System.Reflection;
using Configgy;
using GameConsole;
using UnityEngine;
using BepInEx;
using HarmonyLib;
using Logger = BepInEx.Logging.Logger;
using BepInEx.Configuration;
using Random = System.Random;
using UnityEngine.AddressableAssets;
using Console = GameConsole.Console;

namespace Scrapheads
{
    class BeamID : MonoBehaviour
    {
    }


    [BepInPlugin("plonk.scrapheads", "scraphead ocs", "1.0.0")]
    public class MainCode : BaseUnityPlugin
    {
        public static AssetBundle tcbundle;
        public static GameObject beam;
        public static BeamgunBeam bgbeam;
        static bool candoshit = false;
        
        
        public static bool ForceNoIgnore = false;


        public static ConfigBuilder ConfigBuilder { get; private set; }

        public static void SendHudMessage(string msg, int delay, bool silent)
        {
            MonoSingleton<HudMessageReceiver>.Instance.SendHudMessage(msg, "", "", delay, silent);
        }


        public static T Fetch<T>(string name)
        {
            // Blocks the calling thread until the Addressables load finishes.
            return Addressables.LoadAssetAsync<T>(name).WaitForCompletion();
        }

        /// <summary>
        /// With autofill the name is prefixed with the bundle's folder path, so callers pass only
        /// the part after "assets/formods/scrapheads/".
        /// </summary>
        public static T FetchFromBundle<T>(string name, bool autofill = false) where T : UnityEngine.Object
        {
            if (!autofill)
            {
                return tcbundle.LoadAsset<T>(name);
            }

            return tcbundle.LoadAsset<T>("assets/formods/scrapheads/" + name);
        }

        public static void SetLayerRecursive(GameObject gobject,string layername)
        {
            gobject.layer = LayerMask.NameToLayer(layername);

            foreach (Transform child in gobject.transform)
            {
                child.gameObject.layer = LayerMask.NameToLayer(layername);


                // GetComponentInChildren includes the child's own Transform, so this is never null
                // and the recursion always runs; children with no children just loop zero times.
                Transform hasChildren = child.GetComponentInChildren<Transform>();
                if (hasChildren != null)
                    SetLayerRecursive(child.gameObject, layername);
            }
        }

        public Vector3 Shake(Vector3 originpos,Vector3 pos , float shakeamt)
        {
            Vector3 shakeamount = pos + new Vector3(UnityEngine.Random.Range(-shakeamt, shakeamt), UnityEngine.Random.Range(-shakeamt, shakeamt), UnityEngine.Random.Range(-shakeamt, shakeamt));
            // Each axis is clamped to within 0.01 of originpos, so however large shakeamt is the
            // result never drifts more than 0.01 from the origin.
            shakeamount = new Vector3(Mathf.Clamp(shakeamount.x, originpos.x - .01f, originpos.x + .01f)
                , Mathf.Clamp(shakeamount.y, originpos.y - .01f, originpos.y + .01f), Mathf.Clamp(shakeamount.z, originpos.z - .01f, originpos.z + .01f));
            return shakeamount;
        }


        /// <summary>
        /// Type 1 is info, 2 warning, 3 error; any other value logs nothing.
        /// </summary>
        public static void Log(string log, int type)
        {
            if (type == 1) { UnityEngine.Debug.Log(log); return; }
            if (type == 2) { UnityEngine.Debug.LogWarning(log); return; }
            if (type == 3) { UnityEngine.Debug.LogError(log); return; }

        }

        public void Awake()
        {
            //LEAVE THIS HERE UNLESS YOU WANT YOUR BUNDLE BROKEN!!!!!!!!
            if (tcbundle == null)
            {
                // The bundle file is expected next to the plugin's own .dll.
                var pluginFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                tcbundle = AssetBundle.LoadFromFile(Path.Combine(pluginFolder, "scrapheads"));
                Log("Got bundle " + tcbundle, 1);
                // Lists every asset path in the bundle so the names used with FetchFromBundle can
                // be checked in the log; a missing bundle lists nothing, so the commands below still
                // register and Update shows the warning.
                for(int i = 0; tcbundle != null && i < tcbundle.GetAllAssetNames().Length; i++)
                {
                    Log(tcbundle.GetAllAssetNames()[i], 1);
                }
            }

            MonoSingleton<Console>.Instance.RegisterCommand(new DebugForceNoIgnore());
            MonoSingleton<Console>.Instance.RegisterCommand(new DebugSpawnScraphead());
            MonoSingleton<Console>.Instance.RegisterCommand(new DebugSpawnGabe());
            MonoSingleton<Console>.Instance.RegisterCommand(new DebugSpawnMannequin());
            MonoSingleton<Console>.Instance.RegisterCommand(new DebugSpawnFilthmachine());
            //here is where you should put all mod code to execute when the game starts, like modifying stats. don't use this for anything that involves gameobjects
            Log("kaboom (scrapheads loaded)", 1);

        }

        public void Start()
        {
            // Patching happens in Start, after Awake has loaded the bundle that the patch methods
            // read from.
            Harmony harmony = new Harmony("plonk.scrapheads");
            harmony.PatchAll();
        }
        public void Update()
        {
            // Runs each frame on the main menu until the bundle is found; while it is missing the
            // HUD warning is sent again every frame.
            if (!candoshit && SceneHelper.CurrentScene == "Main Menu")
            {
                if (tcbundle != null) { candoshit = true; }

                else
                {//show a message if the mod isn't loaded properly.
                     //modified version of what was in the cybergrind randomizer 4.1 and earlier used
                    SendHudMessage("Scrapheads mod failed to load.\r\n" +
                        "<color=green>The asset bundle (filename \"scrapheads\") is missing or in the wrong place. please place it where the mod's .dll is located.</color>", 0, true);
                }
            }
                

            //does all of this when a level gets loaded. separate from scene because this can be a new staircase ex. level 1-2 to level 1-1
            if (candoshit && SceneHelper.CurrentScene != "Main Menu")
            {
                
                // The beam is parented to the camera, so when a level unloads it is destroyed and
                // Unity's null check reports it null, which creates a new one in the next level.
                if( beam == null)
                {
                    //sets the beam's position and rotation to be just in front of the player.
                    // if you want stuff to spawn on place other than the beam, you can do the same method as this but for whatever else you want to spawn.
                    beam = UnityEngine.Object.Instantiate<GameObject>( //spawn given object
                        Fetch<GameObject>("Assets/Prefabs/Unused/BeamgunBeam.prefab"), //find object by asset name (such as "Assets/Prefabs/...")
                        MonoSingleton<CameraController>.instance.transform.position, //position
                        MonoSingleton<CameraController>.instance.transform.rotation, //rotation
                        MonoSingleton<CameraController>.instance.transform); //beam is a child of this transform
                    bgbeam = beam.GetComponent<BeamgunBeam>(); //store a reference to the BeamgunBeam component here.
                    //set the beam width to something really small so you can't see it, otherwise the beam won't work properly
                    //you could make this not important by putting bgbeam.beamWidth = 0; in the update hook, but i didn't think it was necesary
                    bgbeam.beamWidth = 0f;
                    // Set to zero together with the width so the hidden beam does not do its
                    // normal checking work.
                    bgbeam.beamCheckSpeed = 0f;
                    // The marker component is what the Update and FixedUpdate patches look for;
                    // without it the beam falls back to the game's normal behaviour and
                    // hitPosition is not kept by the replacement.
                    beam.AddComponent<BeamID>();
                }

                


            }
        }

        public static GameObject SpawnEnemy(int type = 1)
        {
            //generate a small random position for a scraphead to spawn on
            Vector3 offset = new Vector3(UnityEngine.Random.Range(-.5f, .5f), UnityEngine.Random.Range(-.5f, .5f), UnityEngine.Random.Range(-.5f, .5f));
            GameObject g = null;
            switch (type)
            {
                case 1:

                    g = FetchFromBundle<GameObject>("sentry with arms/armedsentry.prefab", true);

                    break;
                case 2:
                    //fetch the prefab for the enemy

                    g = FetchFromBundle<GameObject>("filthmachine/filth zombie.prefab", true);

                    break;
                case 3:

                    // This enemy spawns 4 units higher than the others, so with the ±0.5 jitter
                    // its height offset lies between 3.5 and 4.5.
                    offset += new Vector3(0, 4, 0);
                    g = FetchFromBundle<GameObject>("scrapflayer/sh156-2.prefab", true);

                    break;
                case 4:


                    g = FetchFromBundle<GameObject>("scrappequin/mannequin.prefab", true);

                    break;
            }

            // Depends on bgbeam from Update, so spawning before any level has loaded has no beam
            // to read; an unknown type leaves g null and Instantiate gets nothing to copy.
            GameObject go = UnityEngine.Object.Instantiate<GameObject>( //spawn given object
                g, //the chosen enemy prefab
                (bgbeam.hitPosition + offset), //beam's hit position plus the small random offset
                MonoSingleton<NewMovement>.instance.transform.rotation); //same rotation as player

            // Spawned enemies are ignored by other enemies unless the toggle is on; the prefab
            // must carry an EnemyIdentifier or this line fails.
            go.GetComponent<EnemyIdentifier>().ignoredByEnemies = !ForceNoIgnore;

            return go;
        }

        static bool canswitchstate = true;

        [HarmonyPatch]
        public class Patches
        {
            static bool injectedEndless = false;

            static bool injectedSpawnmenu = false;

            [HarmonyPrefix]
            [HarmonyPatch(typeof(BeamgunBeam), "FixedUpdate")]
            public static bool BeamFixedUpdatePatch(BeamgunBeam __instance)
            {
                // Only the marked aiming beam skips its FixedUpdate; every other BeamgunBeam keeps
                // the game's fixed-step logic.
                if (__instance.GetComponent<BeamID>())
                {
                    return false;
                }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch(typeof(BeamgunBeam), "Update")]
            public static bool BeamUpdatePatch(BeamgunBeam __instance)
            {
                // Unmarked beams run the game's own Update untouched; only the beam carrying
                // BeamID gets the replacement below and returns false so the original never runs
                // for it.
                if (!__instance.GetComponent<BeamID>())
                {
                    return true;
                }

                // A zero fakeStartPoint means none is set, so the line starts at its own transform
                // instead.
                if (__instance.fakeStartPoint != Vector3.zero)
                    __instance.line.SetPosition(0, __instance.fakeStartPoint);
                else
                    __instance.line.SetPosition(0, __instance.line.transform.position);


                // Facing used when nothing is hit, pointing back toward the beam; a hit replaces
                // it with the surface normal.
                Vector3 forward = __instance.transform.forward * -1f;
                RaycastHit raycastHit;
                LayerMask layer = LayerMaskDefaults.Get(LMD.EnemiesAndEnvironment);
                // The player layer is added only while the beam may hit the player and its damage
                // cooldown has run out; otherwise the ray passes through the player.
                if (__instance.canHitPlayer && __instance.playerDamageCooldown <= 0f)
                    layer = LayerMaskDefaults.Get(LMD.EnemiesEnvironmentAndPlayer);

                // The ray has no length limit, and with no hit the point falls back to 100 units
                // straight ahead, so hitPosition is always set and spawns never land at a stale
                // point.
                if (Physics.Raycast(__instance.transform.position, __instance.transform.forward, out raycastHit, float.PositiveInfinity, layer, QueryTriggerInteraction.Ignore))
                {
                    __instance.hitPosition = raycastHit.point;
                    forward = raycastHit.normal;
                }
                else
                {
                    __instance.hitPosition = __instance.transform.position + __instance.transform.forward * 100f;
                }
                __instance.line.SetPosition(1, __instance.hitPosition);
                __instance.hitParticle.transform.position = __instance.hitPosition;
                __instance.hitParticle.transform.forward = forward;

                return false;
            }


            [HarmonyPostfix]
            [HarmonyPatch(typeof(EndlessGrid), "Start")]
            public static void OnStart(EndlessGrid __instance, ref PrefabDatabase ___prefabs)
            {
                // The prefab database is a shared asset, so the arrays are only grown once per
                // session; without the flag each arena start would append the same enemies again.
                if (!injectedEndless)
                {
                    injectedEndless = true;

                    EndlessEnemy[] projectileEnemies = ___prefabs.projectileEnemies;
                    // Two slots are added to the projectile list, for example 10 entries become 12
                    // with the new ones at indexes 10 and 11.
                    EndlessEnemy[] newProjectileEnemies = new EndlessEnemy[projectileEnemies.Length + 2];
                    Array.Copy(projectileEnemies, newProjectileEnemies, projectileEnemies.Length);

                    newProjectileEnemies[newProjectileEnemies.Length - 2] = FetchFromBundle<EndlessEnemy>("ArmedSentryData.asset", true);
                    newProjectileEnemies[newProjectileEnemies.Length - 1] = FetchFromBundle<EndlessEnemy>("MannequinData.asset", true);


                    ___prefabs.projectileEnemies = newProjectileEnemies;

                    EndlessEnemy[] meleeEnemies = ___prefabs.meleeEnemies;
                    EndlessEnemy[] newMeleeEnemies = new EndlessEnemy[meleeEnemies.Length + 1];
                    Array.Copy(meleeEnemies, newMeleeEnemies, meleeEnemies.Length);

                    newMeleeEnemies[newMeleeEnemies.Length - 1] = FetchFromBundle<EndlessEnemy>("FilthmachineData.asset", true);

                    ___prefabs.meleeEnemies = newMeleeEnemies;

                    // Only logs; this also loads a fourth asset that is not added to either list.
                    Debug.Log("injected scrapheads: " + FetchFromBundle<EndlessEnemy>("ArmedSentryData.asset", true).prefab + ", " + FetchFromBundle<EndlessEnemy>("ScrapflayerData.asset", true).prefab + ", " + FetchFromBundle<EndlessEnemy>("FilthmachineData.asset", true).prefab + ", " + FetchFromBundle<EndlessEnemy>("MannequinData.asset", true).prefab);

                }
            }

            /// <summary>
            /// The spawnable database is a shared asset too, so the three entries are appended on
            /// the first SpawnMenu Awake only.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(typeof(SpawnMenu), "Awake")]
            public static void InjectSpawnmenu(
                ref SpawnableObjectsDatabase ___objects)
            {
                if (injectedSpawnmenu)
                    return;
                injectedSpawnmenu = true;
                SpawnableObject[] enemies = ___objects.enemies;
                // Three extra slots at the end; original order is preserved by Array.Copy before
                // the new ones are written.
                SpawnableObject[] newEnemies = new SpawnableObject[enemies.Length + 3];
                Array.Copy(enemies, newEnemies, enemies.Length);

                newEnemies[newEnemies.Length - 3] = FetchFromBundle<SpawnableObject>("FilthmachineSpawnable.asset", true);
                newEnemies[newEnemies.Length - 2] = FetchFromBundle<SpawnableObject>("ArmedsentrySpawnable.asset", true);
                newEnemies[newEnemies.Length - 1] = FetchFromBundle<SpawnableObject>("SentryquinSpawnable.asset", true);
                ___objects.enemies = newEnemies;
            }
        }
    }
    public class DebugSpawnScraphead : ICommand
    {
        public string Name { get { return "scrapheads-make-sh156"; } }
        public string Description { get { return ""; } }
        public string Command { get { return "scrapheads-make-sh156"; } }
        public void Execute(Console con, string[] args)
        {
            
            MainCode.Log("Spawned scraphead", 1);
            MainCode.SpawnEnemy(1);
        }
    }

    public class DebugSpawnFilthmachine : ICommand
    {
        public string Name { get { return "scrapheads-make-filthmach"; } }
        public string Description { get { return ""; } }
        public string Command { get { return "scrapheads-make-filthmach"; } }
        public void Execute(Console con, string[] args)
        {
            MainCode.Log("Spawned filthmachine", 1);
            MainCode.SpawnEnemy(2);
        }
    }

    public class DebugSpawnGabe : ICommand
    {
        public string Name { get { return "scrapheads-make-sh156-2"; } }
        public string Description { get { return ""; } }
        public string Command { get { return "scrapheads-make-sh156-2"; } }
        public void Execute(Console con, string[] args)
        {
            MainCode.Log("Spawned gabemachine", 1);
            MainCode.SpawnEnemy(3);
        }
    }

    public class DebugSpawnMannequin : ICommand
    {
        public string Name { get { return "scrapheads-make-scrappequin"; } }
        public string Description { get { return ""; } }
        public string Command { get { return "scrapheads-make-scrappequin"; } }
        public void Execute(Console con, string[] args)
        {
            MainCode.Log("Spawned scrappequin", 1);
            MainCode.SpawnEnemy(4);
        }
    }
    public class DebugForceNoIgnore : ICommand
    {
        public string Name { get { return "scrapheads-toggle-forcenoignore"; } }
        public string Description { get { return ""; } }
        public string Command { get { return "scrapheads-toggle-forcenoignore"; } }
        public void Execute(Console con, string[] args)
        {
            Debug.Log("forcenoignore set to " + !MainCode.ForceNoIgnore);
            // The log line above prints the new value before it is assigned, since it negates the
            // current one.
            MainCode.ForceNoIgnore = !MainCode.ForceNoIgnore;
            

        }
    }
}
