/*
 * Builds one shared planet model that globe items clone when they initialise. Initialise loads
 * bundled materials and a planet mesh, then waits for the moon registry to freeze before detecting
 * optional plugins, creating the storage object and filtering the preset moons. Build picks a
 * source in a fixed order: special-cased planets get a bundled or borrowed material on the bundled
 * mesh; otherwise the mesh is copied from the level's planet prefab, and if that is skipped or
 * fails, a material is chosen from the level's tags. The result is cached by level ID, so repeated
 * calls for the same level return the existing object untouched.
 */
using BepInEx.Bootstrap;
using Dawn;
using Dawn.Utils;
using GlobeScrap.Configs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GlobeScrap
{
    internal static class GlobeBuilder
    {
        public const string celestialTint_GUID = "CelestialTint";
        public const string chameleon_GUID = "butterystancakes.lethalcompany.chameleon";
        public const string artificeBlizzard_GUID = "butterystancakes.lethalcompany.artificeblizzard";

        /// <summary>
        /// planetStorage is the parent, and planetObject is the single template reused for every
        /// level, so each build must overwrite the mesh, material and transform values left by the
        /// previous one.
        /// </summary>
        private static GameObject planetStorage;
        private static GameObject planetObject;

        private static bool ChameleonEnabled;
        private static bool SnowyArtEnabled;
        private static bool CelestialTintEnabled;

        private static Mesh planetMesh;

        private static Material artificeMatReference;
        private static Material embrionMatReference;
        private static Material gordionMatReference;
        private static Material desertMatReference;
        private static Material forestMatReference;
        private static Material snowyMatReference;

        /// <summary>
        /// Materials and the mesh load at once; everything that needs the moon list is deferred to
        /// the OnFreeze callback, and the Artifice and Embrion materials are fetched later, on
        /// demand.
        /// </summary>
        public static void Initialise()
        {
            AssetBundle bundle = AssetBundleUtils.LoadBundle(System.Reflection.Assembly.GetExecutingAssembly(), "globeimages");

            desertMatReference = bundle.LoadAsset<Material>("Assets/LethalCompany/Mods/CompanyGlobes/Assets/DesertPlanet.mat");
            forestMatReference = bundle.LoadAsset<Material>("Assets/LethalCompany/Mods/CompanyGlobes/Assets/ForestPlanet.mat");
            snowyMatReference = bundle.LoadAsset<Material>("Assets/LethalCompany/Mods/CompanyGlobes/Assets/SnowPlanet.mat");
            gordionMatReference = bundle.LoadAsset<Material>("Assets/LethalCompany/Mods/CompanyGlobes/Assets/OceanPlanet.mat");

            planetMesh = bundle.LoadAsset<Mesh>("Assets/LethalCompany/Mods/CompanyGlobes/Assets/PlanetMesh.asset");

            LethalContent.Moons.OnFreeze += () =>
            {
                RegisterCompatibilities();

                MakePlanetStorage();

                // Until this callback runs, registeredMoons stays empty and every prefab copy uses
                // MeshFilter 0.
                registeredMoons = MoonConfig.BuildMoonConfig();
            };
        }

        private static void RegisterCompatibilities()
        {
            ChameleonEnabled = Chainloader.PluginInfos.ContainsKey(chameleon_GUID);
            SnowyArtEnabled = Chainloader.PluginInfos.ContainsKey(artificeBlizzard_GUID);

            // CelestialTintEnabled is assigned only when that plugin is loaded, and is true only
            // when its vanilla mode is off; otherwise it keeps its default of false.
            if(Chainloader.PluginInfos.ContainsKey(celestialTint_GUID))
            {
                CelestialTintEnabled = CheckCT();
            }
        }

        /// <summary>
        /// NoInlining delays resolving the CelestialTint types until this runs, which happens only
        /// after the plugin was found; any exception while reading the setting counts as disabled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private static bool CheckCT()
        {
            try
            {
                return !CelestialTint.ModConfig.VanillaMode.Value;
            }
            catch
            {
                return false;
            }
        }
       
        private static void MakePlanetStorage()
        {
            planetStorage = new GameObject("planetStorage");

            planetObject = new GameObject();
            planetObject.transform.parent = planetStorage.transform;

            planetStorage.transform.position = new Vector3(0, -10f, 1012);

            // Resetting the cache key makes the next Build fill the new, empty planetObject even
            // for the level that was built last.
            previousLevelID = -1;
        }

        /// <summary>
        /// Level ID of the last build; -1 marks that nothing has been built into the current
        /// planetObject.
        /// </summary>
        private static int previousLevelID = -1;

        public static GameObject Build(SelectableLevel level)
        {
            // Unity's == null is also true for a destroyed object, so storage that was destroyed
            // is recreated here.
            if (planetStorage == null) MakePlanetStorage();

            // Two globes for the same level share one build: the second call skips this block and
            // receives the same object.
            if(previousLevelID != level.levelID)
            {
                previousLevelID = level.levelID;

                if (BuildPrefabbedPlanets(level)) return planetObject;

                // With CelestialTint active, the || short-circuits, so the prefab copy is skipped
                // and the tag material is always used.
                if(CelestialTintEnabled || !BuildFromPrefab(level)) BuildFromLevelTag(level);
            }
           
            return planetObject;
        }

        /// <summary>
        /// Returns true when planetObject is fully prepared; false sends the level on to the prefab
        /// and tag paths.
        /// </summary>
        private static bool BuildPrefabbedPlanets(SelectableLevel level)
        {
            switch (TrimPlanetName(level.PlanetName))
            {
                case "Artifice":

                    // Artifice prefers the snow material when the blizzard plugin is loaded, then
                    // the Chameleon material, then the forest material.
                    if (SnowyArtEnabled)
                    {
                        PresetMoon(snowyMatReference);
                        return true;
                    }
                    if (ChameleonEnabled)
                    {
                        // The material is fetched and tuned only once; later calls reuse the
                        // cached reference with its changed properties, and a null result is
                        // retried on the next build.
                        if(artificeMatReference == null)
                        {
                            artificeMatReference = GetArtMat();
                            if (artificeMatReference != null)
                            {
                                artificeMatReference.SetFloat("_Metallic", 0f);
                                artificeMatReference.SetFloat("_Smoothness", 0.25f);
                                artificeMatReference.SetFloat("_NormalScale", 0.05f);
                            }
                        }
                        if (artificeMatReference != null) 
                        {
                            PresetMoon(artificeMatReference);
                            return true;
                        }
                    }
                    PresetMoon(forestMatReference);
                    return true;

                case "Embrion":

                    // Embrion is handled only when Chameleon is loaded; otherwise the break leads
                    // to false and the level goes through the prefab path.
                    if (ChameleonEnabled)
                    {
                        if(embrionMatReference == null)
                        {
                            embrionMatReference = GetEmbMat();
                            if (embrionMatReference != null)
                            {
                                embrionMatReference.SetFloat("_Metallic", 0f);
                                embrionMatReference.SetFloat("_Smoothness", 0.25f);
                                embrionMatReference.SetFloat("_NormalScale", 0.05f);
                            }
                        }
                        if (embrionMatReference != null) 
                        {
                            PresetMoon(embrionMatReference);
                        }
                        return true;
                    }

                    break;

                case "Gordion":
                case "Liquidation":
                    PresetMoon(gordionMatReference);
                    return true;
            }
            return false;
        }


        /// <summary>
        /// NoInlining keeps the Chameleon types from being resolved until this runs; any exception
        /// returns null, and the caller treats null as unavailable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private static Material GetArtMat()
        {
            try
            {
                return Chameleon.Patches.PlanetPreviewPatches.artificeMat;
            }
            catch
            {
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private static Material GetEmbMat()
        {
            try
            {
                return Chameleon.Patches.PlanetPreviewPatches.embrionMat;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A preset's offsets and scale are applied after CopyFromPrefab has set the
        /// size-normalised scale; without a preset, MeshFilter 0 is copied with zero position and
        /// identity rotation.
        /// </summary>
        private static bool BuildFromPrefab(SelectableLevel level)
        {
            PresetMoon thisMoon = registeredMoons.Find(x => x.name == TrimPlanetName(level.PlanetName));

            if (CopyFromPrefab(level.planetPrefab.transform, thisMoon == null ? 0 : thisMoon.positionInPrefab))
            {
                planetObject.transform.localPosition = (thisMoon != null && thisMoon.positionOffset.HasValue) ? thisMoon.positionOffset.Value : Vector3.zero;
                planetObject.transform.localRotation = (thisMoon != null && thisMoon.rotationOffset.HasValue) ? Quaternion.Euler(thisMoon.rotationOffset.Value) : Quaternion.identity;

                if (thisMoon != null)
                {
                    if (thisMoon.scale.HasValue)
                    {
                        // Multiplies the fit scale from CopyFromPrefab: a fit of 0.5 with a preset
                        // of 0.67 ends at 0.335.
                        planetObject.transform.localScale *= thisMoon.scale.Value;
                    }
                }

                planetObject.layer = 6;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Strips only leading spaces, digits and hyphens: "41 Experimentation" becomes
        /// "Experimentation", while "Asteroid-13" is unchanged because its digits trail. A name
        /// made only of those characters becomes empty.
        /// </summary>
        public static string TrimPlanetName(string name)
        {
            return name.TrimStart(new[] { ' ', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '-' });
        }

        private static void BuildFromLevelTag(SelectableLevel level)
        {
            // The first tag, in the order AllTags returns them, that matches a known key decides
            // the material; unknown tags are passed over, and if none match, the forest material
            // is used.
            foreach (NamespacedKey tag in level.GetDawnInfo().AllTags())
            {
                switch (tag.Key)
                {
                    case "desert":
                    case "canyon":
                    case "wasteland":
                    case "volcanic":
                    case "rocky":
                    case "argon":
                        PresetMoon(desertMatReference);
                        return;

                    case "forest":
                    case "valley":
                    case "marsh":
                        PresetMoon(forestMatReference);
                        return;

                    case "tundra":
                    case "snow":
                        PresetMoon(snowyMatReference);
                        return;

                    case "company":
                    case "ocean":
                        PresetMoon(gordionMatReference);
                        return;
                }
            }
            PresetMoon(forestMatReference);
        }        

        /// <summary>
        /// Swaps in the bundled mesh and the given material and resets the transform, so offsets or
        /// scale left on the shared object by an earlier prefab copy do not carry over.
        /// </summary>
        private static void PresetMoon(Material overrideMaterial)
        {    
            var meshFilter = planetObject.GetComponent<MeshFilter>() ?? planetObject.AddComponent<MeshFilter>();
            meshFilter.mesh = planetMesh;

            var meshRenderer = planetObject.GetComponent<MeshRenderer>() ?? planetObject.AddComponent<MeshRenderer>();
            meshRenderer.material = overrideMaterial;

            planetObject.transform.localPosition = Vector3.zero;
            planetObject.transform.localRotation = Quaternion.identity;
            planetObject.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Filled by the OnFreeze callback in Initialise; it holds only presets for moons that are
        /// registered.
        /// </summary>
        public static List<PresetMoon> registeredMoons = new List<PresetMoon>();

        /// <summary>
        /// Takes the MeshFilter at prefabPosition in GetComponentsInChildren order, which includes
        /// the prefab root, and copies its mesh and materials; it returns false when that object
        /// has no MeshRenderer, and Build then falls back to tags.
        /// </summary>
        private static bool CopyFromPrefab(Transform reference, int prefabPosition)
        {
            MeshFilter[] filters = reference.GetComponentsInChildren<MeshFilter>();
            Transform targetObject = filters[prefabPosition].transform;

            planetObject.name = targetObject.name;
            
            MeshFilter original_mf = targetObject.GetComponent<MeshFilter>();
            MeshRenderer original_mr = targetObject.GetComponent<MeshRenderer>();

            if (original_mf != null && original_mr != null)
            {
                CopyMeshFilter(original_mf, planetObject);
                CopyMeshRenderer(original_mr, planetObject);

                Vector3 size = original_mf.mesh.bounds.size;
                // Scales the longest side of the mesh bounds to 2 units: bounds of (4, 2, 1) give
                // 2 / 4 = 0.5.
                float scalingFactor = 2f / Mathf.Max(size.x, size.y, size.z);

                planetObject.transform.localScale = Vector3.one * scalingFactor;
                planetObject.transform.position = -original_mf.mesh.bounds.center * scalingFactor;
                return true;
            }
            else { return false; }
        }

        private static void CopyMeshFilter(MeshFilter original, GameObject destination)
        {
            // Existing components are reused because planetObject persists from one level to the
            // next.
            var mf = destination.GetComponent<MeshFilter>() ?? destination.AddComponent<MeshFilter>();
            mf.mesh = original.sharedMesh;
        }

        private static void CopyMeshRenderer(MeshRenderer original, GameObject destination)
        {
            var mr = destination.GetComponent<MeshRenderer>() ?? destination.AddComponent<MeshRenderer>();
            // sharedMaterials keeps the prefab's assets; reading mr.material below gives this
            // renderer its own instance of the first material, so the property changes do not
            // alter the level prefab's asset.
            mr.materials = original.sharedMaterials;

            mr.material.SetFloat("_Metallic", 0f);
            mr.material.SetFloat("_Smoothness", 0.25f);
            mr.material.SetFloat("_NormalScale", 0.05f);
        }
    }
}
