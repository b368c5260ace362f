// Stand-ins for the mod libraries BepInEx and Configgy: the plugin's base class and attribute, and
// the types that it only imports or declares.
using System;

namespace BepInEx
{
    public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }
}

namespace BepInEx.Logging
{
    public class Logger { }
}

namespace BepInEx.Configuration
{
    // Only here so that the namespace exists.
    public class ConfigFile { }
}

namespace Configgy
{
    public class ConfigBuilder { }
}
