/*
 * Loads the plugin and, on Awake, applies the assembly's Harmony patches and logs that it loaded.
 */
using HarmonyLib;
using BepInEx;
using BepInEx.Logging;

namespace CalviDex
{
    [BepInPlugin("ixlaza.firstmod", "Ticking Hoarding Bugs", "1.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // PatchAll applies every HarmonyPatch class in this assembly.
            new Harmony("ixlaza.tickingbugs").PatchAll();
            Logger.LogInfo("TICKING HOARDING BUGS LOADED!");
        }
    }
}
