using System.Collections;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Events;
using Unity.Netcode;

namespace GlobeScrap.Behaviours;

class GlobeFurniture : NetworkBehaviour
{
    public Transform planetContainer = null;
    public float passiveSpinRotation = 0.3f;
    public float transitionSpeed = 10f;
    private bool isTransitioning = false;
    private bool queued = false;
    private static readonly UnityEvent PlanetChangedEvent = new(); // static so that all the globe objects listen to the same event
    public Material mat;

    private void OnEnable()
    {
        PlanetChangedEvent.AddListener(CreateGlobe);        
        CreateGlobe(); // create our current globe upon being spawned
    }

    private void OnDisable()
    {
        PlanetChangedEvent.RemoveListener(CreateGlobe);
    }

    /// <summary>
    /// Change the globe for all (listening) globes
    /// </summary>
    public static void ChangePlanet()
    {
        PlanetChangedEvent.Invoke();
    }

    /// <summary>
    /// Create the globe that corresponds to the level
    /// </summary>
    private void CreateGlobe()
    {
        if (queued) // one queue at a time so it doesnt transition 8912301289359123 times in a couple of frames because doing multiple listeners at once is shit
            return;
        StartCoroutine(TransitionGlobeModel());
    }

    /// <summary>
    /// Transition from one globe model to another
    /// </summary>
    private IEnumerator TransitionGlobeModel()
    {
        queued = true;
        // Only one coroutine waits here at a time, because queued blocks further starts until it
        // resumes.
        yield return new WaitUntil(() => !isTransitioning);
        // Cleared before the transition runs, so a change arriving mid-transition can still queue
        // one more.
        queued = false;
        isTransitioning = true;
        var oldGlobe = SetupOldGlobe();
        var hadNoPreviousGlobe = oldGlobe == null;
        var newGlobe = SetupNewGlobe(hadNoPreviousGlobe);
        // With no old globe, the new one starts at fill 0 and is shown at once.
        if (hadNoPreviousGlobe)
        {
            isTransitioning = false;
            yield break;
        }

        var t = 0f;

        while (t < 1f)
        {
            // transitionSpeed is the duration in seconds: at 10, t reaches 1 after about 10
            // seconds of frames.
            t += Time.deltaTime / transitionSpeed;
            // The old globe fills from 0 to 1 while the new one goes from 1 to 0.
            foreach (var material in oldGlobe.materials) material.SetFloat("_FillAmount", t);
            foreach (var material in newGlobe.materials) material.SetFloat("_FillAmount", 1-t);
            yield return null;
        }
        ClearTransform(oldGlobe.transform);
        isTransitioning = false;
    }

    /// <summary>
    /// Set up the globe we want to transition from
    /// </summary>
    private Renderer? SetupOldGlobe()
    {
        Transform globe;
        if (planetContainer.childCount > 0)
        {
            globe = planetContainer.GetChild(0);
            globe.localPosition += Vector3.right * -0.001f; // to fix the issue of emission with two znormals crossing over each other
        }
        else
        {
            return null;
        }
        var rend = globe.GetComponent<Renderer>();
        if (rend == null)
            return null;
        foreach (var material in rend.materials)
        {
            material.SetFloat("_Reverse", 1);
        }
       
        return rend;
    }

    /// <summary>
    /// Set up the globe we want to transition to
    /// </summary>
    private Renderer? SetupNewGlobe(bool instant)
    {
        var prefab = GlobeBuilder.Build(StartOfRound.Instance.currentLevel);
        var newGlobe = Instantiate(prefab, planetContainer, worldPositionStays: false).transform;
        var rend = newGlobe.GetComponent<Renderer>();
        var materials = new Material[rend.materials.Length];
        for (var i = 0; i < rend.materials.Length; i++)
        {
            // Each slot gets a copy of mat carrying the prefab material's texture and tint.
            var material = new Material(mat);
            material.SetTexture("_MainTex",rend.materials[i].GetTexture("_BaseColorMap")); 
            material.SetColor("_ColourTint", rend.materials[i].color);
            material.SetFloat("_FillAmount", instant ? 0 : 1);
            materials[i] = material;
        }
       
        rend.materials = materials;

        return rend;
    }

    private void ClearTransform(Transform t)
    {
        Destroy(t.gameObject);
    }

    public void Update()
    {
        // The spin is applied per frame, not per second, so its speed follows the frame rate.
        planetContainer.Rotate(Vector3.forward, passiveSpinRotation);
    }
}
