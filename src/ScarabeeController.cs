/*
 * Drives one beetle on a canvas: it wanders, pauses, flees from nearby touches and can be crushed.
 * Start picks the first destination. ScarabeeRandomDestination starts the Move coroutine. Move
 * steps the beetle toward scarabeeNewPos each frame and then starts ScarabeeStop. ScarabeeStop
 * halts, waits, and calls ScarabeeRandomDestination again, which closes the loop. Update only
 * eases the rotation toward the heading that Move sets. OnClickNearby stops all coroutines and
 * restarts Move through RunAway. Kill ends everything and tells the shared BeetleSpawner, whose
 * beetles list every beetle reads for spacing checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScarabeeController : MonoBehaviour
{
    private Animator m_ScarabeeAnim;
    private RectTransform rt;
    private bool dead;
    public BeetleSpawner spawner;
    public GameObject xpAnim;
    public AudioSource scarabAudio;
    public AudioClip deathSound;
    public AudioClip moveSound;
    public AudioClip runSound;
    public GameObject explo;
    /// <summary>
    /// Multiplied, not assigned, for each wander leg; Halt resets it to 1 before every new
    /// destination, so a wander speed stays between 0.75 and 2.5.
    /// </summary>
    private float scarabeeSpeed;
    /// <summary>
    /// Becomes true once the nearest beetle has been out of range; after that, coming back within
    /// range ends the move.
    /// </summary>
    private bool collides;
    /// <summary>
    /// False for the first second (see the Invoke in Start), so spacing checks are skipped at
    /// spawn.
    /// </summary>
    private bool canCollide;
    public ParticleSystem trail;
    public Animator MainShake;
    public Animator PalaceShake;
    public int xpToGive = 5;
    /// <summary>
    /// Compared with the scaled touch distance computed in OnClickNearby; closer touches trigger a
    /// flight.
    /// </summary>
    private float flightThreshold = 18f;
    private Vector3 oldPos = Vector3.zero;
    private Vector3 scarabeeNewPos = Vector3.zero;
    private Quaternion scarabeeNewRot = Quaternion.Euler(Vector3.zero);
    /// <summary>
    /// The first leg is exempt from the per-axis no-progress check in Move.
    /// </summary>
    private bool firstMove = true;
    private bool canMove = true;

    private void Start()
    {
        this.m_ScarabeeAnim = base.GetComponent<Animator>();
        this.rt = base.gameObject.GetComponent<RectTransform>();
        this.scarabeeSpeed = 1f;
        this.ScarabeeRandomDestination();

        if ((bool)MenuManager.UIMainController)
            this.MainShake = MenuManager.UIMainController.screenShaker;
        if ((bool)MenuManager.UIPalaceController)
            this.PalaceShake = MenuManager.UIPalaceController.canvasAnimator;

        base.Invoke("StartColliding", 1f);
    }

    private void Update()
    {
        if (!this.dead && this.canMove)
        {
            this.m_ScarabeeAnim.transform.rotation = Quaternion.Lerp(this.m_ScarabeeAnim.transform.rotation, this.scarabeeNewRot, Time.deltaTime * 10f);
        }
    }

    public void SetSimulationSpace(Transform t)
    {
        if (trail == null)
            return;
        var mainModule = trail.main;
        mainModule.customSimulationSpace = t;
    }

    private void ScarabeeRandomDestination()
    {
        // X is random in [0, width/1.25], then clamped to within width/1.75 of the current screen
        // X; for example, width 1000 and beetle at x 100 gives the range [-471, 671], so a roll of
        // 800 becomes 671.
        this.scarabeeNewPos = new Vector2(Mathf.Clamp(UnityEngine.Random.Range(0f, (float)Screen.width / 1.25f), Camera.main.WorldToScreenPoint(this.rt.position).x - (float)Screen.width / 1.75f, Camera.main.WorldToScreenPoint(this.rt.position).x + (float)Screen.width / 1.75f), Mathf.Clamp(UnityEngine.Random.Range(0f, (float)Screen.height / 1.25f), Camera.main.WorldToScreenPoint(this.rt.position).y - (float)Screen.width / 1.75f, Camera.main.WorldToScreenPoint(this.rt.position).y + (float)Screen.width / 1.75f));
        this.scarabeeNewPos = Camera.main.ScreenToWorldPoint(this.scarabeeNewPos);
        this.scarabeeNewPos.z = 0f;
        this.m_ScarabeeAnim.SetBool("Walk", true);
        // Speed was reset to 1 by Halt, so this product is the leg's speed.
        this.scarabeeSpeed *= UnityEngine.Random.Range(0.75f, 2.5f);
        this.m_ScarabeeAnim.speed = this.scarabeeSpeed;
        base.StartCoroutine(this.Move());
    }

    private IEnumerator Move()
    {
        // Legs faster than 2.1 use the run sound; all others use the move sound.
        if (this.scarabeeSpeed <= 2.1f)
            PlayScarabAudio(moveSound);
        else if (this.scarabeeSpeed > 2.1f)
            PlayScarabAudio(runSound);
        // The loop ends when both axes are within 0.01 of the target, or when canMove is false.
        while ((!Approximately(this.transform.position.x, this.scarabeeNewPos.x) || !Approximately(this.transform.position.y, this.scarabeeNewPos.y)) && this.canMove)
        {
            Vector3 difference = this.scarabeeNewPos - this.transform.position;

            // Atan2 gives the heading in radians; 57.29578 converts it to degrees, and subtracting
            // 90 makes a heading straight up along +Y give zero rotation.
            this.scarabeeNewRot = Quaternion.Euler(0f, 0f, Mathf.Atan2(difference.y, difference.x) * 57.29578f - 90f);

            this.oldPos = this.transform.position;
            // The step is Time.deltaTime × speed, and Z is kept at the parent's Z.
            this.transform.position = Vector3.MoveTowards(new Vector3(this.transform.position.x, this.transform.position.y, this.transform.parent.position.z), new Vector3(this.scarabeeNewPos.x, this.scarabeeNewPos.y, this.transform.parent.position.z), Time.deltaTime * this.scarabeeSpeed);
            // A frame with no progress (on both axes after the first move, or in total distance)
            // ends the move so the beetle cannot stall forever.
            if (!this.firstMove && (Approximately(this.transform.position.x, this.oldPos.x) && Approximately(this.transform.position.y, this.oldPos.y)) || Approximately(Vector2.Distance(this.transform.position, this.oldPos), 0f))
            {
                this.scarabeeNewPos.z = this.transform.parent.position.z;
                this.transform.position = this.oldPos;
                break;
            }

            // Needs at least two beetles because NearestScarab skips any beetle at distance 0,
            // which includes this one.
            if (spawner.beetles.Count >= 2 && canCollide)
                if (Vector3.Distance(this.transform.localPosition, NearestScarab(spawner.beetles).localPosition) < Screen.width / 4.5f)
                {
                    // Stepping back to oldPos and breaking ends the leg, and the usual pause then
                    // follows.
                    if (this.collides)
                    {
                        this.scarabeeNewPos.z = this.transform.parent.position.z;
                        this.transform.position = this.oldPos;
                        break;
                    }
                }
                else
                    this.collides = true;
            yield return new WaitForEndOfFrame();
        }

        // Reached after any exit from the loop, whether the beetle arrived, stalled or was
        // blocked.
        if (firstMove) firstMove = false;
        base.StartCoroutine(this.ScarabeeStop());
        yield break;
    }

    private void StartColliding()
    {
        this.canCollide = true;
    }

    /// <summary>
    /// Returns the closest beetle at a non-zero distance, or null if there is none.
    /// </summary>
    private Transform NearestScarab(List<ScarabeeController> ScarabList)
    {
        Transform tMin = null;
        float minDist = Mathf.Infinity;
        Vector3 currentPos = base.transform.position;
        foreach (ScarabeeController scarab in ScarabList)
        {
            float dist = Vector3.Distance(currentPos, scarab.gameObject.transform.position);

            if (dist < minDist)
            {
                if (dist != 0)
                {
                    tMin = scarab.gameObject.transform;
                    minDist = dist;
                }
            }
        }

        return tMin;
    }

    private IEnumerator ScarabeeStop()
    {
        this.Halt();
        // A random pause of 0.5 to 2.1 seconds comes before the next destination; this is what
        // keeps the wander loop going.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2.1f));
        this.ScarabeeRandomDestination();
        yield break;
    }

    private void Halt()
    {
        if (scarabAudio != null)
            scarabAudio.Stop();
        this.scarabeeSpeed = 1f;
        if (m_ScarabeeAnim != null)
        {
            this.m_ScarabeeAnim.speed = 1f;
            this.m_ScarabeeAnim.SetBool("Walk", false);
        }
    }

    public void OnClickNearby()
    {
        if (dead)
            return;
        // Screen-space distance from the touch to the beetle.
        float flightDistance = Vector2.Distance(InputManager.GetTouchPosition(), Camera.main.WorldToScreenPoint(this.transform.position));
        // Scaled by twice the spawner's rect width; for example, 150 px with a 500-wide spawner
        // gives 150 × 100 / 1000 = 15, which is below 18, so the beetle flees.
        flightDistance = flightDistance * 100f / (this.spawner.GetComponent<RectTransform>().rect.width * 2f);
        if (flightDistance < this.flightThreshold)
        {
            this.Halt();
            // Cancels the current Move or ScarabeeStop so only the flight leg runs.
            base.StopAllCoroutines();
            this.RunAway(flightDistance);
        }
    }

    private void RunAway(float dist)
    {
        // Maps the distance to 1 at the touch point and 0 at the threshold; for example, 9 becomes
        // 0.5.
        dist = 1f - dist / flightThreshold;

        if ((bool)m_ScarabeeAnim)
            this.m_ScarabeeAnim.SetBool("Walk", true);

        // Compute the difference vector of position to the
        // touch with respect to the screen.
        Vector3 differenceTouch = new Vector3(
            InputManager.GetTouchPosition().x - Camera.main.WorldToScreenPoint(transform.position).x,
            InputManager.GetTouchPosition().y - Camera.main.WorldToScreenPoint(transform.position).y, 0);

        // Compute the new position relative to the screen.
        this.scarabeeNewPos = Camera.main.WorldToScreenPoint(this.transform.position) + new Vector3(
            (-differenceTouch.x + (-differenceTouch.x > 0f ? Screen.width / 3 : -Screen.width / 3)) * dist,
            (-differenceTouch.y + (-differenceTouch.y > 0f ? Screen.height / 3 : -Screen.height / 3)) * dist, 0f);

        // Then, compute the world position.
        this.scarabeeNewPos = Camera.main.ScreenToWorldPoint(this.scarabeeNewPos);
        this.scarabeeNewPos.z = 0f;
        // Speed is at least 1 and at most 5; dist 0.5 gives 2.5, which is above 2.1 and so plays
        // the run sound.
        this.scarabeeSpeed = Mathf.Max(dist * 5f, 1f);

        if ((bool)m_ScarabeeAnim)
            this.m_ScarabeeAnim.speed = this.scarabeeSpeed;
        base.StartCoroutine(this.Move());
    }

    public void Kill()
    {

        // Setting dead stops the rotation in Update and makes OnClickNearby return.
        dead = true;
        scarabAudio.Stop();
        base.StopAllCoroutines();
        ParticleSystem.EmissionModule trailParticle = trail.emission;
        trailParticle.enabled = false;
        m_ScarabeeAnim.SetTrigger("Die");
        SoundManager.PlayClip(SoundManager.Menu_screenTap);
        explo.SetActive(true);
        SoundManager.PlayClip(SoundManager.Menu_crushedBeetle);
        MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.BeetlesCrushed, 1);
        SaveManager.StatsSaveInfo.sumCrushedBeetles += 1;
        // Assigned before OnBeetleDeath so the spawner can read which beetle died.
        spawner.LastDeadBeetle = this;
        spawner.OnBeetleDeath();
        KillCo();
    }

    private void KillCo()
    {
        // Until FastKill runs, the dead beetle stays in spawner.beetles and still counts in other
        // beetles' spacing checks.
        Utils.WaitAndMakeAction(2, FastKill);
    }

    public void FastKill()
    {
        spawner.beetles.Remove(this);
        // Unity's overloaded comparison is false for a destroyed object, so a second call skips
        // Destroy.
        if (this != null)
            Destroy(gameObject);
    }

    private void PlayScarabAudio(AudioClip chosenClip)
    {

        if (!SoundManager.useSounds)
            return;
        scarabAudio.volume = TypeAudioSource.SFX.volume;
        // Pitch follows speed up to 2.1; faster legs keep pitch 1.
        if (scarabeeSpeed <= 2.1f)
            scarabAudio.pitch = scarabeeSpeed;
        else if (scarabeeSpeed > 2.1f)
            scarabAudio.pitch = 1;
        scarabAudio.clip = chosenClip;
        scarabAudio.Play();
    }

    private bool Approximately(float x, float x2)
    {
        // Uses a fixed tolerance of 0.01 in world units.
        return Mathf.Abs(x - x2) <= 0.01f;
    }
}
