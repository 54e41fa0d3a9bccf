/*
 * Holds hand-tuned placement data for known moons and reduces it to the moons actually registered
 * in the game. Each preset names a moon by its trimmed planet name and gives the index of the
 * MeshFilter to copy from that moon's planet prefab, plus optional position, rotation and scale
 * corrections. GlobeBuilder calls BuildMoonConfig once the moon registry is frozen and stores the
 * result in registeredMoons, which BuildFromPrefab searches by name.
 */
using Dawn;
using Dawn.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace GlobeScrap.Configs
{
    internal class MoonConfig
    {
        /// <summary>
        /// Names must equal GlobeBuilder.TrimPlanetName output exactly, because lookups compare
        /// with ==; only leading digits, spaces and hyphens are stripped, so "Asteroid-13" keeps
        /// its suffix.
        /// </summary>
        private static readonly List<PresetMoon> presetMoons = new List<PresetMoon>()
        {
            new PresetMoon("Assurance", positionInPrefab: 1),
            new PresetMoon("Asteroid-13", positionInPrefab: 44, scale: 0.67f),
            new PresetMoon("Awakening", positionInPrefab: 2),
            new PresetMoon("Bilge", positionInPrefab: 1),
            new PresetMoon("Calist", positionInPrefab: 1, rotationOffset: new Vector3(0, 90, 0), scale: 0.95f),
            new PresetMoon("Cubatres", positionInPrefab: 0, rotationOffset: new Vector3(316.6853f, 143.8695f, 272.1489f), scale: 0.67f),
            new PresetMoon("Chronos", positionInPrefab: 1),
            new PresetMoon("Core", positionInPrefab: 1),
            new PresetMoon("Desolation", positionInPrefab: 0, scale: 0.67f),
            new PresetMoon("Duckstroid-14", positionInPrefab: 1, positionOffset: new Vector3(-0.0026f, -0.32f, -1.001f)),
            new PresetMoon("Espira", positionInPrefab: 1),
            new PresetMoon("Experimentation", positionInPrefab: 1),
            new PresetMoon("Faith", positionInPrefab: 1),
            new PresetMoon("Filitrios", positionInPrefab: 1),
            new PresetMoon("Gratar", positionInPrefab: 1),
            new PresetMoon("Hope", positionInPrefab: 113),
            new PresetMoon("Hyve", positionInPrefab: 19, scale: 0.67f),
            new PresetMoon("Impact", positionInPrefab: 112),
            new PresetMoon("Infernis", positionInPrefab: 2),
            new PresetMoon("Kanie", positionInPrefab: 1),
            new PresetMoon("Kiln", positionInPrefab: 1),
            new PresetMoon("Kiri", positionInPrefab: 1),
            new PresetMoon("Lecaro", positionInPrefab: 0, scale: 0.67f),
            new PresetMoon("Lithium", positionInPrefab: 1),
            new PresetMoon("Lua", positionInPrefab: 1),
            new PresetMoon("Navel", positionInPrefab: 113),
            new PresetMoon("Obscura", positionInPrefab: 1),
            new PresetMoon("Offense", positionInPrefab: 1),
            new PresetMoon("Oxyde", positionInPrefab: 0,rotationOffset: new Vector3(0, 0, 90)),
            new PresetMoon("Outpost 31", positionInPrefab: 0, rotationOffset: new Vector3(90, 0, 0)),
            new PresetMoon("Praetor", positionInPrefab: 1),
            new PresetMoon("Perplexing", positionInPrefab: 2),
            new PresetMoon("Phobos / Deimos", positionInPrefab: 11),
            new PresetMoon("Repose", positionInPrefab: 2),
            new PresetMoon("Row", positionInPrefab: 1),
            new PresetMoon("Spring", positionInPrefab: 113),
            new PresetMoon("Terra", positionInPrefab: 1),
            new PresetMoon("Trial", positionInPrefab: 112),
            new PresetMoon("Wistful", positionInPrefab: 1),
        };

        public static List<PresetMoon> BuildMoonConfig()
        {
            List<PresetMoon> newMoons = new List<PresetMoon>();

            // Output order follows LethalContent.Moons iteration, not this list; a registered moon
            // with no preset is left out and later copies MeshFilter 0 with no corrections in
            // BuildFromPrefab.
            foreach (var moonPair in LethalContent.Moons)
            {
                // Moons whose GetNumberlessPlanetName is empty are skipped before their prefab is
                // touched.
                if (moonPair.Value.GetNumberlessPlanetName() == string.Empty) continue;

                var planetPrefab = moonPair.Value.Level.planetPrefab;
                var filters = planetPrefab.GetComponentsInChildren<MeshFilter>();

                var planetName = GlobeBuilder.TrimPlanetName(LethalContent.Moons[moonPair.Key].Level.PlanetName);
                var matchingMoon = presetMoons.Find(x => x.name == planetName);

                // Two moons that trim to the same name add the same preset twice; BuildFromPrefab
                // uses Find, which takes the first, so the repeat changes nothing.
                if (matchingMoon == null) continue;

                newMoons.Add(matchingMoon);
            }

            return newMoons;
        }
    }

    /// <summary>
    /// A null optional field means no correction: BuildFromPrefab keeps position at zero and
    /// rotation at identity, and leaves the computed scale unchanged.
    /// </summary>
    public class PresetMoon
    {
        public string name;
        /// <summary>
        /// Zero-based index into GetComponentsInChildren&lt;MeshFilter&gt;() of the level's planet
        /// prefab; it must be less than that array's length.
        /// </summary>
        public int positionInPrefab;
        public Vector3? positionOffset;
        public Vector3? rotationOffset;
        /// <summary>
        /// Multiplies the size-normalised scale: 0.67 turns the 2-unit fit into about 1.34 units.
        /// </summary>
        public float? scale;

        public PresetMoon(
            string name,
            int positionInPrefab,
            Vector3? positionOffset = null,
            Vector3? rotationOffset = null,
            float? scale = null)
        {
            this.name = name;
            this.positionInPrefab = positionInPrefab;
            this.positionOffset = positionOffset;
            this.rotationOffset = rotationOffset;
            this.scale = scale;
        }
    }
}
