/*
 * Keeps up to maxBeetles ScarabeeController instances under this RectTransform, spawning one after
 * a random delay whenever below the cap. Each beetle gets a back reference to this spawner and an
 * off-edge start position. Disabling destroys them all and stops spawning. One second after
 * enable, the spawner claims the static ActiveSpawer slot if it is still active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BeetleSpawner : MonoBehaviour
{
    public ScarabeeController beetleModel;

    [HideInInspector]
    public List<ScarabeeController> beetles = new List<ScarabeeController>();
    public int maxBeetles = 3;

    public bool keepSpawning = true;
    public float minSpawnTime = 5f;
    public float maxSpawnTime = 20f;
    float targetSpawnTime;
    float spawnCounter;
    bool spawning;

    RectTransform thisTransform;

    public UnityEvent onBeetleDeath;

    public static BeetleSpawner ActiveSpawer { get; private set; }
    public int BeetleCount 
    { 
        get 
        { 
            return beetles == null ? 0 : beetles.Count; 
        } 
    }
    public ScarabeeController LastDeadBeetle { get; set; }

    void Awake()
    {
        beetles = new List<ScarabeeController>();
    }

    void OnEnable()
    {
        StartCoroutine(MakeMeActiveSpawner());

        if (thisTransform == null)
        {
            thisTransform = GetComponent<RectTransform>();
        }

        spawning = true;
        ResetSpawnCounter();
    }

    IEnumerator MakeMeActiveSpawner()
    {
        yield return new WaitForSeconds(1);
        
        // The wait lets the object be disabled first; only a spawner still active in the hierarchy
        // takes the static slot, so the last one to finish the wait wins.
        if (gameObject.activeInHierarchy)
        {
            ActiveSpawer = this;
        }
    }

    void ResetSpawnCounter()
    {
        targetSpawnTime = Random.Range(minSpawnTime, maxSpawnTime);
        spawnCounter = 0;
    }

    private void Update()
    {
        // At the cap the counter is frozen, not reset, so once a slot frees up the remaining time
        // runs on.
        if (!spawning ||  beetles.Count >= maxBeetles)
        {
            return;
        }

        spawnCounter += Time.deltaTime;

        if (spawnCounter >= targetSpawnTime)
        {
            ResetSpawnCounter();

            if (beetleModel != null)
            {
                SpawnBeetle(beetleModel.gameObject);
            }

            // With keepSpawning false, only one timed spawn happens per enable; OnEnable turns
            // spawning back on.
            if (!keepSpawning)
            {
                spawning = false;
            }
        }
    }

    public void SpawnBeetle(int number)
    {
        for (int i = 0; i < number; i++)
        {
            SpawnBeetle(beetleModel.gameObject);
        }
    }

    public void SpawnBeetle(GameObject beetle)
    {
        var scarab = Instantiate(beetle, transform).GetComponent<ScarabeeController>();
        beetles.Add(scarab);
        scarab.spawner = this;
        scarab.GetComponent<RectTransform>().anchoredPosition3D = RequestSpawnPoint();
        scarab.SetSimulationSpace(transform);
    }

    void OnDisable()
    {
        ResetList();
        spawning = false;
    }

    public void OnClickNearby()
    {
        foreach (var beetle in beetles)
        {
            beetle.OnClickNearby();
        }
    }

    public void OnBeetleDeath()
    {
        onBeetleDeath.Invoke();
    }

    void ResetList()
    {
        for (int i = 0; i < beetles.Count; i++)
        {
            Destroy(beetles[i].gameObject);
        }

        beetles.Clear();
    }

    Vector3 RequestSpawnPoint()
    {
        var tr = GetComponent<RectTransform>().rect;
        var gap = tr.width / 8;

        // x is one eighth of the width past the right edge or before the left edge, and y spans
        // the height plus that margin, both shifted so the rect centre is the origin. Example:
        // width 800, height 400 give a gap of 100, x of 500 or -500, and y from -300 to 300.
        Vector3 newPos = new Vector3((Random.Range(0, 2) == 0 ? (tr.width + gap) : -gap) - tr.width / 2, Random.Range(-gap, tr.height + gap) - tr.height / 2);

        return newPos;
    }
}
