using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spawns random decoration pieces on alternating sides of a rect and moves them with parallax when
/// a scroll view is given.
/// </summary>
public class DecoSpawner : MonoBehaviour
{
    //these range from lighter models to the more massive ones
    public List<DecoPiece> model1;
    public List<DecoPiece> model2;
    public List<DecoPiece> model3;
    List<List<DecoPiece>> objectReservoir;

    public int decoToSpawn = 4;
    public bool automaticGap;
    public bool hideSomewhat;
    public bool logStuff;

    public ScrollRect scrollView;

    public GameObject lightBubbleFX;
    GameObject thisLightBubbleFX;

    RectTransform thisTransform;
    List<DecoPiece> sceneObjects = new List<DecoPiece>();

    public float preGap = 420;
    public float gap = 960;
    public float variance = 320;
    float particlesShapeScaleFactor = 0.00521f;
    float particleEmissionPerUnit = 0.3f;

    public RectTransform ThisTransform
    {
        get; private set;
    }

    void Awake()
    {
        if (MenuManager.PerformanceFriendlyMode)
        {
            // Performance mode removes only this component, so no decorations or particles are
            // spawned.
            Destroy(this); return;
        }

        if (scrollView == null)
        {
            return;
        }

        scrollView.onValueChanged.AddListener(OnScroll);
    }

    void OnEnable()
    {
        if (logStuff)
        {
            Debug.Log(gameObject.name + " has been enabled");
        }

        ThisTransform = GetComponent<RectTransform>();
        StartCoroutine(WaitAndSpawnDeco(decoToSpawn));
    }

    List<List<DecoPiece>> ObjectReservoir
    {
        get
        {
            if (objectReservoir == null)
            {
                objectReservoir = new List<List<DecoPiece>>(); // init empty
                objectReservoir.Add(model1);
                objectReservoir.Add(model2);
                objectReservoir.Add(model3);
            }

            return objectReservoir;
        }
    }

    IEnumerator WaitAndSpawnDeco(int decoToSpawn)
    {
        // Waiting for a physics step lets the rect size settle before it is read.
        yield return new WaitForFixedUpdate();
        //we need the rect to update before our internal computations
        SpawnDeco(decoToSpawn, ObjectReservoir[Random.Range(0, ObjectReservoir.Count)]);
        yield return null;
        StartCoroutine(SpawnLightBubble());
    }

    void SpawnDeco(int decoToSpawn, List<DecoPiece> decoList)
    {
        bool decoOnLeft = Random.Range(0, 2) == 0;

        if (automaticGap)
        {
            // Only rects taller than 1920 recompute the spacing; shorter ones keep the inspector
            // values.
            if (ThisTransform.rect.height > 1920)
            {
                //man this is ugly
                int decoToSpawnManual = decoToSpawn % 2 == 0 ? decoToSpawn : decoToSpawn + 1; //spawnedDecoTotal must be a multiple of 2
                preGap = ThisTransform.rect.height / (decoToSpawnManual + 1);
                // With 4 pieces on a 3000 tall rect: preGap is 3000/5 = 600, gap is 3000/3 = 1000,
                // variance about 333. Above 4 pieces the gap doubles. With decoToSpawn at 1 the
                // count rounds to 2, giving a divisor of 1.
                gap = ThisTransform.rect.height / (decoToSpawnManual - 1) * (decoToSpawnManual <= 4 ? 1 : 2);
                variance = gap / 3;
            }
        }

        for (int i = 0; i < decoToSpawn; i++)
        {
            //hey y'know, we only spawn one boi and duplicate if we need more
            SpawnDecoPiece(decoList[Random.Range(0, decoList.Count)], (i / 2) + 1, decoOnLeft = !decoOnLeft);
        }
    }

    void SpawnDecoPiece(DecoPiece transf, int position, bool left)
    {
        //cha-hing! you got ya chance to do a mutation
        if (transf.alternateVersion != null && Random.Range(0f, 1f) < transf.chanceToMutate)
        {
            transf = transf.alternateVersion;
        }

        DecoPiece newPiece = Instantiate(transf, transform);

        //makes sure the anchor is on the right if the boi goes right
        if (!left)
        {
            // A negative x scale mirrors the piece, and the top-right anchor lets it grow from the
            // right edge.
            newPiece.RectTransform.localScale = new Vector3(-1, 1, 1);
            newPiece.RectTransform.anchorMin = Vector2.one;
            newPiece.RectTransform.anchorMax = Vector2.one;
        }

        //positions depends on elements on screen, since we want something first time and then something else (1 = first, 2 = second/third)
        float currentHeight = -1 * position * (position == 1 ? preGap : gap) //there's for sure a more mathematical way to write this
                              + Random.Range(-variance, variance);

        //if it's only this one scrollchart that actually have actual scroll, then we cap 'em
        if (scrollView == null)
        {
            // Without scrolling, pieces are kept below the top and are placed near the bottom if
            // they would fall past it.
            currentHeight = currentHeight > 0 ? Random.Range(-variance, 0) : currentHeight;
            currentHeight -= 420; //420 weird offset that puts them a little higher, gotta think `bout that..
            currentHeight = currentHeight < -ThisTransform.rect.height ? Random.Range(-ThisTransform.rect.height, -ThisTransform.rect.height + variance) : currentHeight;
        }

        // The offset from the anchor is width divided by a per-piece divider, negative on the left
        // so it moves toward the side edge.
        float currentDistance = (newPiece.RectTransform.rect.width / (hideSomewhat ? newPiece.hideDistanceDivider : newPiece.shownDistanceDivider)) * (left ? -1 : 1);
        newPiece.RectTransform.anchoredPosition3D = new Vector3(currentDistance, currentHeight);

        newPiece.parent = this;
        newPiece.RandomizeAspect();
        newPiece.ComputeParallax(new Vector2(currentDistance, currentHeight), ThisTransform.rect.height);

        sceneObjects.Add(newPiece);
    }

    IEnumerator SpawnLightBubble()
    {
        thisLightBubbleFX = Instantiate(lightBubbleFX, transform);
        // Kept inactive until its shape and emission are set, so it does not emit with the
        // prefab's settings for one frame.
        thisLightBubbleFX.SetActive(false);

        //simulationspace change
        var lumiParticles = thisLightBubbleFX.GetComponent<ParticleSystem>();
        var mm = lumiParticles.main;
        mm.simulationSpace = ParticleSystemSimulationSpace.Custom;
        mm.customSimulationSpace = transform;

        //computations lol
        var sm = lumiParticles.shape;
        // Shape height follows the rect height: 1920 times 0.00521 is about 10.
        sm.scale = new Vector3(sm.scale.x, ThisTransform.rect.height * particlesShapeScaleFactor, sm.scale.z);

        var em = lumiParticles.emission;
        var er = em.rateOverTime;
        //that might look stupid lol
        er.constantMin = sm.scale.y * particleEmissionPerUnit * 0.75f;
        er.constantMax = sm.scale.y * particleEmissionPerUnit * 1.25f;
        em.rateOverTime = er;

        yield return null;
        thisLightBubbleFX.SetActive(true);
    }

    void OnDisable()
    {
        if (logStuff)
        {
            Debug.Log(gameObject.name + " has been disabled");
        }

        ResetList();
    }

    void ResetList()
    {
        for (int i = 0; i < sceneObjects.Count; i++)
        {
            Destroy(sceneObjects[i].gameObject);
        }

        sceneObjects.Clear();

        // The light bubble is destroyed along with the pieces, so each enable builds a fresh one.
        Destroy(thisLightBubbleFX);
    }

    void OnScroll(Vector2 pos)
    {
        // Uses this object's own local y within the scroll content, not the scroll value passed
        // in.
        float actualNormPos = 1 - transform.localPosition.y / ThisTransform.rect.height;

        foreach (DecoPiece dp in sceneObjects)
        {
            dp.OnScroll(actualNormPos);
        }
    }

}
