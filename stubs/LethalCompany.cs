// Stand-in for Lethal Company, the game that hosts the mod, not the game itself: the item base class, the
// round with its levels, and the few other classes that the mod reads.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    public bool isPocketed;
    public virtual void Start() { }
    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
    public virtual int GetItemDataToSave() => 0;
    public virtual void LoadItemSaveData(int saveData) { }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public SelectableLevel[] levels;
    public SelectableLevel currentLevel;
    public int currentLevelID;

    private void Awake() => Instance = this;

    // Not inlined, so that a patch on it runs on every call.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeLevel(int levelID)
    {
        currentLevelID = levelID;
        currentLevel = levels[levelID];
    }
}

public class SelectableLevel
{
    public int levelID;
    public string PlanetName;
    public GameObject planetPrefab;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour { }
}
