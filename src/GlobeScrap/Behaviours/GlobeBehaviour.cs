/*
 * A grabbable globe that shows one moon's planet model and spins when used. The server decides the
 * planet index, taken from the current level or from save data, and pushes it to the host and
 * every client through SyncPlanetIDRpc; a client asks for it with RequestPlanetIDRpc. Start always
 * launches WaitForID, which polls isSet every frame and then builds the model through
 * GlobeBuilder, so the planet appears only after an index has arrived. ItemActivate starts
 * SpinGlobe, which turns planetContainer along an easing curve.
 */
using BepInEx.Bootstrap;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

namespace GlobeScrap.Behaviours
{
    public class GlobeBehaviour : GrabbableObject
    {
        /// <summary>
        /// True once planetID holds a usable value, set by SyncPlanetIDRpc or LoadItemSaveData;
        /// Start, RequestPlanetIDRpc and WaitForID all branch on it.
        /// </summary>
        private bool isSet = false;
        public Transform planetContainer;
        public float spinSpeed = 8f;
        public AnimationCurve spinDecceleration;
        private bool isSpinning;
        private float spinTime;
        /// <summary>
        /// Index into StartOfRound.Instance.levels, and the only value this item writes to the
        /// save.
        /// </summary>
        private int planetID;

        private static bool? _PoltergeistCompat;
        private static bool PoltergeistCompat
        {
            get
            {
                // The plugin list is checked on first access only, and the answer is shared by
                // every globe through the static field.
                _PoltergeistCompat ??= Chainloader.PluginInfos.ContainsKey("coderCleric.Poltergeist");
                return _PoltergeistCompat.Value;
            }
        }


        public override void Start()
        {
            base.Start();

            if(PoltergeistCompat)
            {
                // Only the host or server spawns the trigger, because spawning a NetworkObject has
                // to happen there; other peers receive it through the network.
                if(NetworkManager.Singleton.IsHost || NetworkManager.Singleton.IsServer) 
                {
                    AddPoltergeistTrigger();
                }
            }

            StartCoroutine(WaitForID());
            // A server whose value is not yet set broadcasts the current level; a server already
            // set by LoadItemSaveData sends nothing here and answers client requests instead.
            if (!isSet && IsServer)
            {
                SyncPlanetIDRpc(StartOfRound.Instance.currentLevelID);
            }
            else if (!IsServer)
            {
                RequestPlanetIDRpc();
            }
        }

        /// <summary>
        /// NoInlining keeps this body out of Start, so the Poltergeist types are resolved only when
        /// this method runs, which happens only when that plugin is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void AddPoltergeistTrigger()
        {
            GameObject dummyObject = Poltergeist.Poltergeist.propInteractibleObject;

            if(dummyObject != null)
            {
                GameObject globeTrigger = Instantiate(dummyObject, transform);
                globeTrigger.GetComponent<Poltergeist.GhostInteractibles.NetworkedInteractible>().intendedParent = transform;
                globeTrigger.name = name + " Interactor";
                // destroyWithScene is false, and the parent is assigned again once the object is
                // spawned.
                globeTrigger.GetComponent<NetworkObject>().Spawn(destroyWithScene: false);
                globeTrigger.transform.parent = transform;
            }
        }

        [Rpc(SendTo.Server)]
        private void RequestPlanetIDRpc()
        {
            // Replies only when the server already has a value; a request that arrives earlier
            // gets no reply.
            if (isSet) SyncPlanetIDRpc(planetID);
        }

        [Rpc(SendTo.ClientsAndHost)]
        private void SyncPlanetIDRpc(int id)
        {
            // Outside an active network session the RPC is ignored and isSet stays false.
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }
          
            planetID = id;
            isSet = true;
        }

        private IEnumerator WaitForID()
        {
            while (!isSet)
            {
                yield return null;
            }

            // Extra bit of time to wait for data
            yield return new WaitForSeconds(2f);
            InitializeItem(planetID);
        }

        private void InitializeItem(int planetID)
        {
            // Build returns one shared template, and the copy made by Instantiate below is what
            // this globe owns.
            GameObject planetReference = GlobeBuilder.Build(StartOfRound.Instance.levels[planetID]);

            if (planetReference != null)
            {
                // Destroy globe placeholder
                Destroy(planetContainer.GetChild(0).gameObject);

                // Check for scan node
                ScanNodeProperties scanNode = gameObject.GetComponentInChildren<ScanNodeProperties>();

                if (scanNode == null)
                {
                    Debug.LogError("Scan node is missing for item!: " + gameObject.name);
                    return;
                }
                else
                {
                    // The trimmed name drops the level number, so "41 Experimentation" gives a
                    // header of "Experimentation Globe".
                    scanNode.headerText = GlobeBuilder.TrimPlanetName(StartOfRound.Instance.levels[planetID].PlanetName) + " Globe";
                }

                // Add planet to globe
                Instantiate(planetReference, planetContainer, false);
            }
        }

        public override int GetItemDataToSave()
        {
            // The base result is discarded; only the planet index is saved.
            base.GetItemDataToSave();
            return planetID;
        }

        public override void LoadItemSaveData(int saveData)
        {
            base.LoadItemSaveData(saveData);
            planetID = saveData;

            var moons = StartOfRound.Instance.levels.Length;
            // Wraps an index that is out of range for the current level list: with 12 levels, a
            // saved 14 becomes 2.
            if (planetID >= moons) planetID %= moons;

            // Marking the value as set lets Start skip its broadcast and lets WaitForID proceed.
            isSet = true;
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);

            // A spin already running blocks a new one, so only one SpinGlobe coroutine turns the
            // container at a time.
            if (GameNetworkManager.Instance.localPlayerController == null || isSpinning)
            {
                return;
            }

            StartCoroutine(SpinGlobe());
        }

        private IEnumerator SpinGlobe()
        {
            isSpinning = true;

            // Randomise time to wind up spin
            spinTime = Mathf.Min(spinTime, Random.Range(0, 10) / 10f);

            // Spin until stopped
            while (spinTime < 2.5f && !isPocketed)
            {
                // Each frame turns the container about its local Z axis by spinSpeed times the
                // curve value at spinTime, in degrees.
                planetContainer.Rotate(Vector3.forward, -spinSpeed * spinDecceleration.Evaluate(spinTime), Space.Self);
                spinTime += Time.deltaTime;
                yield return null;
            }

            // Pocketing the globe ends the loop early and leaves spinTime where it stopped, which
            // the Min above uses on the next spin.
            isSpinning = false;

        }
    }
}
