/*
 * Harmony postfix that calls GlobeFurniture.ChangePlanet each time StartOfRound.ChangeLevel has
 * finished running.
 */
using HarmonyLib;

namespace GlobeScrap.Behaviours
{
    public static class ChangeLevelPatch
    {
        [HarmonyPatch(typeof(StartOfRound), "ChangeLevel")]
        [HarmonyPostfix]
        public static void ChangeLevel()
        {
            GlobeFurniture.ChangePlanet();
        }
    }
}
