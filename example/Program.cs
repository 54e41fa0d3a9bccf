// The start: plays the part of the game, BepInEx and DawnLib (through the stand-ins in stubs/), as they would
// load the mod, and prints what the mod made of each step.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using Dawn;
using GameNetcodeStuff;
using GlobeScrap;
using GlobeScrap.Behaviours;
using Unity.Netcode;
using UnityEngine;

// The host NetworkManager and the Dawn entry in Chainloader.PluginInfos are put in place before
// the Plugin component is added, so both already exist when it starts.
new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
Chainloader.PluginInfos[Dawn.MyPluginInfo.PLUGIN_GUID] = new BepInEx.PluginInfo();
new GameObject("CompanyGlobes").AddComponent<Plugin>();

// Each Awake stores its component in the static Instance, and the local player is set on
// GameNetworkManager before any level or globe exists.
var round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = new GameObject("Player").AddComponent<PlayerControllerB>();
// Level registers each moon in LethalContent.Moons while the array is built; Rend's single planet
// is built without a MeshRenderer.
round.levels = new[]
{
    Level(0, "41 Experimentation", "rocky", Planet("Moon", 1f, true), Planet("Experimentation", 4f, true)),
    Level(1, "85 Rend", "snow", Planet("Rend", 3f, false)),
    Level(2, "71 Gordion", "company", Planet("Gordion", 2f, true)),
};
// Freeze follows all three Add calls, and the next line prints the names
// GlobeBuilder.registeredMoons holds afterwards.
LethalContent.Moons.Freeze();
Console.WriteLine($"Moon presets kept: {string.Join(", ", GlobeBuilder.registeredMoons.Select(moon => moon.name))}");
// Sets currentLevelID to 0 and currentLevel to Experimentation before any globe is made.
round.ChangeLevel(0);

var globe = Globe();
var furniture = new GameObject("Globe Furniture").AddComponent<GlobeFurniture>();
furniture.planetContainer = new GameObject("Planet Container").transform;
furniture.planetContainer.parent = furniture.transform;
furniture.mat = new Material { name = "Globe Transition" };
// 25 frames of 0.1 s make the 2.5 s named in the printout.
Time.RunFrames(25, 0.1f);
Console.WriteLine($"Globe scrap after 2.5 s: {Describe(globe.planetContainer)}; scan text \"{globe.gameObject.GetComponentInChildren<ScanNodeProperties>().headerText}\"");
Console.WriteLine($"Globe furniture: {Describe(furniture.planetContainer)}");

globe.ItemActivate(true);
// 30 frames, 3 s, run past the spin curve's last key at 2.5 s.
Time.RunFrames(30, 0.1f);
Console.WriteLine($"Globe scrap used, 3 s later its planet container turned to {globe.planetContainer.localRotation}");

// The value is saved while level 0 is current, so the globe loaded later carries data from before
// the change to Rend.
var saved = globe.GetItemDataToSave();
round.ChangeLevel(1);
Console.WriteLine($"Saved the globe as moon {saved}, then changed level to {round.currentLevel.PlanetName}");
// The loop runs for second 0, 4 and 8, each running 40 frames of 0.1 s (4 s), and prints 4, 8 and
// 12 s.
for (var second = 0; second < 12; second += 4)
{
    Time.RunFrames(40, 0.1f);
    Console.WriteLine($"Globe furniture {second + 4} s after the change: {Describe(furniture.planetContainer)}");
}

var loaded = Globe();
loaded.LoadItemSaveData(saved);
Time.RunFrames(25, 0.1f);
Console.WriteLine($"Loaded globe: {Describe(loaded.planetContainer)}; scan text \"{loaded.gameObject.GetComponentInChildren<ScanNodeProperties>().headerText}\"");

// The bounds are centred at y 0.5 and are size long on each side; for example, size 4 gives
// extents of 2. Without rendered, Describe later prints an empty material and fill.
static GameObject Planet(string name, float size, bool rendered)
{
    var planet = new GameObject(name + " Planet");
    planet.AddComponent<MeshFilter>().mesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0, 0.5f, 0), Vector3.one * size) };
    if (rendered) planet.AddComponent<MeshRenderer>().material = new Material { name = name + " Surface" };
    return planet;
}

// Planets become children of a new prefab; the moon is keyed lethal_company plus name, with the
// tag under lethal_level_tags.
static SelectableLevel Level(int id, string name, string tag, params GameObject[] planets)
{
    var prefab = new GameObject(name + " Prefab");
    foreach (var planet in planets) planet.transform.parent = prefab.transform;
    var level = new SelectableLevel { levelID = id, PlanetName = name, planetPrefab = prefab };
    LethalContent.Moons.Add(new NamespacedKey("lethal_company", name), new DawnMoonInfo(level, new NamespacedKey("lethal_level_tags", tag)));
    return level;
}

// As the globe scrap's prefab holds it: a planet container with a placeholder, a scan node and a spin curve.
static GlobeBehaviour Globe()
{
    var item = new GameObject("Globe");
    var container = new GameObject("Planet Container").transform;
    container.parent = item.transform;
    new GameObject("Placeholder").transform.parent = container;
    new GameObject("Scan Node").AddComponent<ScanNodeProperties>().transform.parent = item.transform;
    var globe = item.AddComponent<GlobeBehaviour>();
    globe.planetContainer = container;
    // The curve falls from 1 at time 0 to 0 at 2.5 s.
    globe.spinDecceleration = new AnimationCurve(new Keyframe(0, 1), new Keyframe(2.5f, 0));
    return globe;
}

// Lists the children in order, joined by " | "; the null-conditionals print blanks for a child
// without a Renderer or MeshFilter instead of throwing.
static string Describe(Transform container) => string.Join(" | ", Enumerable.Range(0, container.childCount).Select(i =>
{
    var planet = container.GetChild(i);
    var material = planet.GetComponent<Renderer>()?.material;
    return $"{planet.name} ({planet.GetComponent<MeshFilter>()?.mesh?.name} mesh, {material?.name} material, fill {material?.GetFloat("_FillAmount")}, scale {planet.localScale})";
}));
