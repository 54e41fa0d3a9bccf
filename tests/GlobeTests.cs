using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Dawn;
using GameNetcodeStuff;
using GlobeScrap.Behaviours;
using HarmonyLib;
using Poltergeist.GhostInteractibles;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GlobeScrap.Tests;

// The game's state is static: the host loads the plugin and the moons once, and every test starts from the
// companion mods unloaded (CelestialTint listed in its vanilla mode) and the moons frozen again.
public class GlobeTests
{
    private static readonly StringWriter log = new();
    private static readonly StartOfRound round;

    static GlobeTests()
    {
        // StartHost sets NetworkManager.Singleton, so every NetworkBehaviour made after this
        // reports IsServer as true.
        new GameObject().AddComponent<NetworkManager>().StartHost();
        // Poltergeist is listed before the plugin loads and Companions never removes it, so it
        // counts as loaded in every test.
        Chainloader.PluginInfos["coderCleric.Poltergeist"] = new();
        var output = Console.Out;
        // AddComponent runs the plugin's Awake synchronously, so swapping the writer around that
        // one call captures its startup output and leaves later output on the real console.
        Console.SetOut(log);
        new GameObject().AddComponent<Plugin>();
        Console.SetOut(output);
        new GameObject().AddComponent<GameNetworkManager>().localPlayerController = new GameObject().AddComponent<PlayerControllerB>();
        // A registered moon whose level is not in round.levels and whose name is only a number.
        LethalContent.Moons.Add(new NamespacedKey("test", "nameless"), new DawnMoonInfo(new SelectableLevel { PlanetName = "99" }));
        round = new GameObject().AddComponent<StartOfRound>();
        // Calist and Adamance have two planet objects each, Rend has no renderer, and Artifice has
        // no tags; the sizes become the meshes' bounds.
        round.levels = new[]
        {
            Level(0, "25 Calist", new[] { "rocky" }, Planet("Moon", 1, true), Planet("Calist", 4, true)),
            Level(1, "85 Rend", new[] { "haunted", "snow" }, Planet("Rend", 3, false)),
            Level(2, "20 Adamance", new[] { "haunted" }, Planet("Adamance", 2, true), Planet("Ring", 5, true)),
            Level(3, "71 Gordion", new[] { "desert" }, Planet("Gordion", 2, true)),
            Level(4, "68 Artifice", new string[0], Planet("Artifice", 2, true)),
        };
        // Makes Calist the current level; the single frame then runs Start on the objects created
        // so far.
        round.ChangeLevel(0);
        Time.RunFrames(1, 0.1f);
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so this reset runs before every test.
    /// </summary>
    public GlobeTests() => Companions();

    /// <summary>
    /// Drops Chameleon and ArtificeBlizzard, always lists CelestialTint but in vanilla mode unless
    /// its GUID is passed, adds each passed GUID, then raises OnFreeze so the mod reacts to that
    /// set; for example Companions(celestialTint_GUID) leaves VanillaMode false.
    /// </summary>
    private static void Companions(params string[] loaded)
    {
        Chainloader.PluginInfos.Remove(GlobeBuilder.chameleon_GUID);
        Chainloader.PluginInfos.Remove(GlobeBuilder.artificeBlizzard_GUID);
        Chainloader.PluginInfos[GlobeBuilder.celestialTint_GUID] = new();
        CelestialTint.ModConfig.VanillaMode.Value = !loaded.Contains(GlobeBuilder.celestialTint_GUID);
        foreach (var guid in loaded) Chainloader.PluginInfos[guid] = new();
        LethalContent.Moons.Freeze();
    }

    /// <summary>
    /// The mesh takes the planet's name and a bounds size of size on every axis, so size 4 gives
    /// (4, 4, 4); a rendered planet gets a surface material and a second one named with " clouds".
    /// </summary>
    private static GameObject Planet(string name, float size, bool rendered)
    {
        var planet = new GameObject(name);
        planet.AddComponent<MeshFilter>().mesh = new Mesh { name = name, bounds = new Bounds(Vector3.one, Vector3.one * size) };
        if (rendered) planet.AddComponent<MeshRenderer>().materials = new[] { new Material { name = name }, new Material { name = name + " clouds" } };
        return planet;
    }

    /// <summary>
    /// The planets become children of a fresh prefab, and the moon is registered under ("test",
    /// name) with each tag in the "tags" namespace.
    /// </summary>
    private static SelectableLevel Level(int id, string name, string[] tags, params GameObject[] planets)
    {
        var level = new SelectableLevel { levelID = id, PlanetName = name, planetPrefab = new GameObject() };
        foreach (var planet in planets) planet.transform.parent = level.planetPrefab.transform;
        LethalContent.Moons.Add(new NamespacedKey("test", name), new DawnMoonInfo(level, tags.Select(tag => new NamespacedKey("tags", tag)).ToArray()));
        return level;
    }

    /// <summary>
    /// The fields are set after AddComponent has already run Awake and OnEnable, but Start only
    /// runs in a frame, so it sees them. The curve falls linearly from 1 at 0 s to 0.2 at 2.5 s; at
    /// 1.25 s it gives 1 - 0.8 * 0.5 = 0.6.
    /// </summary>
    private static GlobeBehaviour Globe(bool scanNode = true)
    {
        var item = new GameObject("Globe");
        var globe = item.AddComponent<GlobeBehaviour>();
        globe.planetContainer = new GameObject().transform;
        globe.planetContainer.parent = item.transform;
        new GameObject("Placeholder").transform.parent = globe.planetContainer;
        if (scanNode) new GameObject().AddComponent<ScanNodeProperties>().transform.parent = item.transform;
        globe.spinDecceleration = new AnimationCurve(new Keyframe(0, 1), new Keyframe(2.5f, 0.2f));
        return globe;
    }

    private static GlobeFurniture Furniture()
    {
        // The furniture's own transform serves as its planet container.
        var furniture = new GameObject().AddComponent<GlobeFurniture>();
        furniture.planetContainer = furniture.transform;
        furniture.mat = new Material();
        return furniture;
    }

    private static Transform[] Planets(Transform container) => Enumerable.Range(0, container.childCount).Select(container.GetChild).ToArray();
    private static string MeshOf(Transform planet) => planet.GetComponent<MeshFilter>().mesh.name;
    /// <summary>
    /// Reads "_FillAmount" from one material of the planet; a material that never had it set gives
    /// 0.
    /// </summary>
    private static float Fill(Transform planet, int material = 0) => planet.GetComponent<Renderer>().materials[material].GetFloat("_FillAmount");

    [Fact]
    public void PluginLoadsItsBundlesAndPatchesChangeLevel()
    {
        Assert.Contains("Plugin GlobeScrap is loaded!", log.ToString());
        // Expects exactly these two bundles, in this order, as loaded through the content
        // handlers.
        Assert.Equal(new[] { "globescrap", "globefurniture" }, Plugin.Mod.Content.Select(content => content.Bundle.name));
        // Looks up the Harmony patches on ChangeLevel and expects one postfix declared in
        // ChangeLevelPatch.
        var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(StartOfRound), nameof(StartOfRound.ChangeLevel)));
        Assert.Contains(patches.Postfixes, patch => patch.PatchMethod.DeclaringType == typeof(ChangeLevelPatch));
    }

    [Fact]
    public void FreezingKeepsOnlyThePresetsOfPresentMoons() =>
        Assert.Equal(new[] { "Calist" }, GlobeBuilder.registeredMoons.Select(moon => moon.name));

    [Theory]
    [InlineData(3, null, "OceanPlanet")]
    [InlineData(4, null, "ForestPlanet")]
    [InlineData(4, GlobeBuilder.artificeBlizzard_GUID, "SnowPlanet")]
    [InlineData(4, GlobeBuilder.chameleon_GUID, "artificeMat")]
    [InlineData(1, null, "SnowPlanet")]
    [InlineData(2, null, "Adamance")]
    [InlineData(2, GlobeBuilder.celestialTint_GUID, "ForestPlanet")]
    public void BuildChoosesThePlanetsMaterial(int level, string companion, string material)
    {
        // Refreezes with only the chosen companion before building, so rows do not leak into each
        // other.
        Companions(companion == null ? new string[0] : new[] { companion });
        Assert.Equal(material, GlobeBuilder.Build(round.levels[level]).GetComponent<Renderer>().material.name);
    }

    [Fact]
    public void BuildCopiesThePresetMeshFittedAndTurned()
    {
        var planet = GlobeBuilder.Build(round.levels[0]).transform;
        Assert.Equal("Calist", MeshOf(planet));
        // Calist's bounds are 4 wide, so the expected scale is 2 / 4 * 0.95 = 0.475, compared to
        // four decimal places.
        Assert.Equal(2f / 4 * 0.95f, planet.localScale.x, 4);
        Assert.Equal(Quaternion.Euler(new Vector3(0, 90, 0)), planet.localRotation);
    }

    [Fact]
    public void BuildDoesNotRebuildTheSameLevel()
    {
        // Zeroes the scale of the first result; a second Build of the same level still shows zero,
        // so it must return the same object instead of building anew.
        GlobeBuilder.Build(round.levels[0]).transform.localScale = Vector3.zero;
        Assert.Equal(Vector3.zero, GlobeBuilder.Build(round.levels[0]).transform.localScale);
    }

    [Fact]
    public void GlobeScrapShowsTheCurrentMoonAfterTwoSeconds()
    {
        var globe = Globe();
        // 1.5 s in, the placeholder is still the only child; 10 more frames reach 2.5 s, past the
        // two seconds.
        Time.RunFrames(15, 0.1f);
        Assert.Equal("Placeholder", Planets(globe.planetContainer).Single().name);
        Time.RunFrames(10, 0.1f);
        Assert.Equal("Calist", MeshOf(Planets(globe.planetContainer).Single()));
        // The header is the moon's name without its number, followed by " Globe".
        Assert.Equal("Calist Globe", globe.gameObject.GetComponentInChildren<ScanNodeProperties>().headerText);
    }

    [Fact]
    public void GlobeScrapWithoutScanNodeLogsAnError()
    {
        var error = Console.Error;
        var written = new StringWriter();
        Console.SetError(written);
        Globe(scanNode: false);
        Time.RunFrames(25, 0.1f);
        Console.SetError(error);
        Assert.Contains("Scan node is missing for item!: Globe", written.ToString());
    }

    [Fact]
    public void SavedGlobeLoadsItsMoonWrappingPastTheLevels()
    {
        var globe = Globe();
        Time.RunFrames(25, 0.1f);
        // The first globe saves 0, the index of the current level.
        Assert.Equal(0, globe.GetItemDataToSave());
        var loaded = Globe();
        // 3 + 5 = 8 is past the five levels; the globe is expected to wrap it back to 3, Gordion.
        loaded.LoadItemSaveData(3 + round.levels.Length);
        Time.RunFrames(25, 0.1f);
        Assert.Equal(3, loaded.GetItemDataToSave());
        Assert.Equal("Gordion Globe", loaded.gameObject.GetComponentInChildren<ScanNodeProperties>().headerText);
    }

    [Fact]
    public void UsingAGlobeSpinsItOnceUntilItStopsOrIsPocketed()
    {
        // Makes a fresh globe, applies the given use, runs the frames and returns how far its
        // container has turned.
        Quaternion SpinOf(Action<GlobeBehaviour> use, int frames)
        {
            var globe = Globe();
            use(globe);
            Time.RunFrames(frames, 0.1f);
            return globe.planetContainer.localRotation;
        }
        var once = SpinOf(globe => globe.ItemActivate(true), 5);
        Assert.NotEqual(Quaternion.identity, once);
        // A second activation during a spin is expected to add nothing.
        Assert.Equal(once, SpinOf(globe => { globe.ItemActivate(true); globe.ItemActivate(true); }, 5));
        // 3 s and 4 s give the same turn, so the spin must have stopped by 3 s.
        Assert.Equal(SpinOf(globe => globe.ItemActivate(true), 30), SpinOf(globe => globe.ItemActivate(true), 40));
        // Pocketing right after activation is expected to give the same turn as no frames at all.
        Assert.Equal(SpinOf(globe => globe.ItemActivate(true), 0), SpinOf(globe => { globe.ItemActivate(true); globe.isPocketed = true; }, 5));
        var player = GameNetworkManager.Instance.localPlayerController;
        // Without a local player no spin is expected; the player is restored for the later tests.
        GameNetworkManager.Instance.localPlayerController = null;
        Assert.Equal(Quaternion.identity, SpinOf(globe => globe.ItemActivate(true), 5));
        GameNetworkManager.Instance.localPlayerController = player;
    }

    [Fact]
    public void HostAddsAPoltergeistInteractorToEachGlobe()
    {
        var globe = Globe();
        // One frame runs Start, where the host is expected to add and spawn the interactor.
        Time.RunFrames(1, 0.1f);
        var interactor = globe.gameObject.GetComponentInChildren<NetworkedInteractible>();
        Assert.Equal("Globe Interactor", interactor.name);
        Assert.Same(globe.transform, interactor.intendedParent);
        Assert.True(interactor.GetComponent<NetworkObject>().IsSpawned);
    }

    [Fact]
    public void FurnitureShowsTheMoonAndFadesToTheNextWhileEnabled()
    {
        var furniture = Furniture();
        var disabled = Furniture();
        // After one frame each furniture shows Calist with no fill.
        Time.RunFrames(1, 0.1f);
        Assert.Equal(0, Fill(Planets(furniture.planetContainer).Single()));
        // The disabled one is expected to keep its moon when the level changes.
        disabled.enabled = false;
        round.ChangeLevel(3);
        // 5 s after the change both planets are expected to be halfway: the old one filling in
        // reverse on both materials, the new one filling in.
        Time.RunFrames(50, 0.1f);
        var (old, next) = (Planets(furniture.planetContainer)[0], Planets(furniture.planetContainer)[1]);
        Assert.Equal(0.5f, Fill(old), 3);
        Assert.Equal(0.5f, Fill(old, 1), 3);
        Assert.Equal(0.5f, Fill(next), 3);
        Assert.Equal(1f, old.GetComponent<Renderer>().material.GetFloat("_Reverse"));
        // 10.5 s after the change only the new planet is expected to remain.
        Time.RunFrames(55, 0.1f);
        Assert.Equal("PlanetMesh", MeshOf(Planets(furniture.planetContainer).Single()));
        Assert.Equal("Calist", MeshOf(Planets(disabled.planetContainer).Single()));
        Assert.NotEqual(Quaternion.identity, furniture.planetContainer.localRotation);
        // Destroying the furniture stops its updates, and level 0 is made current again so later
        // tests start on Calist.
        UnityEngine.Object.Destroy(furniture.gameObject);
        round.ChangeLevel(0);
    }
}
