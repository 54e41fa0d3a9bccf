// Stand-ins for the companion mods that the mod reads when they are loaded (CelestialTint, Chameleon,
// Poltergeist), not the mods themselves: each gives only the value that the mod reads.
using BepInEx.Configuration;
using Unity.Netcode;
using UnityEngine;

namespace CelestialTint
{
    public static class ModConfig
    {
        public static ConfigEntry<bool> VanillaMode { get; } = new();
    }
}

namespace Chameleon.Patches
{
    public static class PlanetPreviewPatches
    {
        public static Material artificeMat = new() { name = "artificeMat" };
        public static Material embrionMat = new() { name = "embrionMat" };
    }
}

namespace Poltergeist
{
    public static class Poltergeist
    {
        public static GameObject propInteractibleObject = MakeProp();

        private static GameObject MakeProp()
        {
            var prop = new GameObject("PropInteractible");
            prop.AddComponent<NetworkObject>();
            prop.AddComponent<GhostInteractibles.NetworkedInteractible>();
            return prop;
        }
    }
}

namespace Poltergeist.GhostInteractibles
{
    public class NetworkedInteractible : NetworkBehaviour
    {
        public Transform intendedParent;
    }
}
