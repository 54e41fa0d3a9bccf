/*
 * Entry point for the plugin: Awake loads the main asset bundle, registers the Dusk mod and its
 * content handlers, starts GlobeBuilder, and uses Harmony to apply only the ChangeLevel patch.
 */
using BepInEx;
using BepInEx.Configuration;
using Dawn.Utils;
using GlobeScrap.Behaviours;
using HarmonyLib;
using System.Reflection;

namespace GlobeScrap
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    [BepInDependency(DawnDep)]
    public class Plugin : BaseUnityPlugin
    {
        public const string DawnDep = Dawn.MyPluginInfo.PLUGIN_GUID;
        public const string PLUGIN_GUID = "CompanyGlobes";
        public const string PLUGIN_NAME = "CompanyGlobes";
        public const string PLUGIN_VERSION = "1.2.0";
        internal static Harmony? Harmony { get; set; }
        public static Dusk.DuskMod Mod { get; private set; } = null!;

        private void Awake()
        {
            var bundle = AssetBundleUtils.LoadBundle(Assembly.GetExecutingAssembly(), "globemain");

            Mod = Dusk.DuskMod.RegisterMod(this, bundle);
            Mod.RegisterContentHandlers();

            // GlobeBuilder loads its own bundle here but defers the moon-dependent setup until the
            // moon registry freezes.
            GlobeBuilder.Initialise(); 
            
            // ??= reuses any existing Harmony instance, and PatchAll with a type patches only that
            // class's annotated methods.
            Harmony ??= new Harmony("PlanetSwapPatch");
            Harmony.PatchAll(typeof(ChangeLevelPatch));
            
            Logger.LogInfo($"Plugin GlobeScrap is loaded!");
        }
    }
}
