/*
 * Moves one reward ball from where it spawns to its target. The owner must set target and xpAnims
 * before Birth, which works out the flight time from distance and speed and picks random curve
 * settings. Update moves the ball along an eased curve with a sideways sway and snaps it to the
 * target. On the following frame it reports arrival to XPAnims through the handler for its kind.
 * OnBirth and OnDeath pass the last ball's birth and each death back to XPAnims.
 */
using UnityEngine;

public class XPBall : MonoBehaviour {
    [HideInInspector] public Transform target;
    [HideInInspector] public XPAnims xpAnims;
    private Vector3 originPosition;
    private Animator animator;
    public GameObject fireworksFX, deathFX, trailFX;
    public RectTransform shadow;
    [HideInInspector] public bool lastBall, isAmethyst, isBankBall;
    private float timeToTarget, distance, lifeTime;
    private bool tracking, lastFrame;
    private float dx, dy, dm;
    [HideInInspector] public float speed = 5.5f;
    public bool adsMode { get; set; }

    /// <summary>
    /// bankBallMaxScale lets bank balls grow from scale 1 to 2 during flight. spawnDistance is the
    /// random spawn jitter on each axis, and maxDelta scales the sideways sway.
    /// </summary>
    private float bankBallMaxScale = 2, spawnDistance = 0.25f, maxDelta = 2;
    private Vector2 shadowMaxD = new Vector2(25, -80);

    public void Birth() {
        this.distance = Vector3.Distance(transform.position, target.position);
        transform.position = new Vector3(transform.position.x + Random.Range(-spawnDistance, spawnDistance), transform.position.y + Random.Range(-spawnDistance, spawnDistance));
        // For example, a distance of 11 at speed 5.5 takes 2 s. A bank ball flies 1.5 times
        // faster, so the same distance takes about 1.33 s.
        this.timeToTarget = this.distance / (speed * (isBankBall ? 1.5f : 1));
        this.originPosition = transform.position;
        // dx and dy lie between a negative bound and 0 and set how far each axis first moves
        // backward. The bounds are narrower for bank balls, and for ads balls on y.
        this.dx = Random.Range(isBankBall ? -0.015f : -0.25f, 0);
        this.dy = Random.Range(adsMode || isBankBall ? -0.025f : -0.25f, 0);
        this.dm = Random.Range(isBankBall ? -0.1f : -0.2f, 1);
        this.animator = this.GetComponent<Animator>();
        this.animator.SetTrigger(isAmethyst ? "LiveAmethyst" : "Live");
        this.tracking = true;
        if (!isBankBall) {
            GameObject fwrk = Instantiate(this.fireworksFX, transform.position, Quaternion.identity, this.xpAnims.gameObject.transform);
            fwrk.GetComponent<UnityEngine.UI.Image>().color = isAmethyst ? new Color32(166, 23, 197, 255) : new Color32(83, 255, 15, 255);
            fwrk.GetComponent<RectTransform>().localScale = new Vector3(0.5f, 0.5f, 1);
            fwrk.GetComponent<RandomColor>().changeColorAtStart = false;
        } else
            this.trailFX.SetActive(false);
    }

    private void Update() {
        if (!this.tracking)
            return;

        this.lifeTime += Time.deltaTime;
        var t = this.lifeTime / this.timeToTarget;
        // The ball spends one frame at the target before reporting. Turning tracking off makes
        // sure it reports only once.
        if (this.lastFrame) {
            this.tracking = false;
            this.OnTargetReached();
        } else if (t < 1) {
            var xTheta = GetTrajectoryTheta(this.dx, t);
            var yTheta = GetTrajectoryTheta(this.dy, t);
            var deltaTheta = GetTrajectoryDelta(this.dm, t);
            var posX = this.originPosition.x * (1 - xTheta) + this.target.position.x * xTheta + deltaTheta * maxDelta;
            var posY = this.originPosition.y * (1 - yTheta) + this.target.position.y * yTheta;
            transform.position = new Vector3(posX, posY, 0);
            if (this.isBankBall)
                this.transform.localScale = Vector3.one * (t * this.bankBallMaxScale + (1 - t));
            // The shadow offset is largest at mid-flight (sin(π·0.5) = 1) and zero at both ends.
            this.shadow.localPosition = this.shadowMaxD * Mathf.Sin(Mathf.PI * t);
        } else {
            this.lastFrame = true;
            transform.position = new Vector3(target.position.x, target.position.y, 0);
            this.shadow.localPosition = Vector3.zero;
        }
    }

    public void OnBirth() {
        if (this.isBankBall)
            return;

        if (this.lastBall)
            this.xpAnims.OnLastBallBirth();
    }

    /// <summary>
    /// Skips the rest of the flight and reports arrival at once.
    /// </summary>
    public void PrematureDeath() {
        this.tracking = false;
        this.OnTargetReached();
    }

    private void OnTargetReached() {
        this.animator.SetTrigger("Die");

        if (this.isBankBall)
            this.xpAnims.OnBankBallReachingTarget(this);

        else if (!this.isAmethyst) {
            Instantiate(this.deathFX, transform.position, Quaternion.identity, this.xpAnims.gameObject.transform);
            this.xpAnims.OnAnyBallReachingTarget(this);
        } else
            this.xpAnims.OnAmethystReachingTarget(this);
    }

    public void OnDeath() {
        this.gameObject.SetActive(false);
        this.xpAnims.OnAnyBallDeath(this);

        // Bank balls never trigger the last-ball callbacks; the designated bank ball's arrival
        // ends that run.
        if (this.isBankBall)
            return;

        if (this.lastBall) {
            if (!this.isAmethyst)
                this.xpAnims.OnLastBallDeath();

            else
                this.xpAnims.OnLastAmethystDeath();
        }
    }

    /// <summary>
    /// The curve runs from 0 at x = 0 to 1 at x = 1. A negative a first dips to a: with a = -0.25,
    /// b = 0.5 and c ≈ 1.618, the lowest point is at x ≈ 0.31. With a = 0 it becomes x².
    /// </summary>
    private float GetTrajectoryTheta(float theta, float x) {
        float a = theta;
        float b = Mathf.Sqrt(-a);
        float c = Mathf.Sqrt(1 - a) + b;
        return Mathf.Pow(-c * x + b, 2) + a;
    }

    private float GetTrajectoryDelta(float delta, float x) {
        // The two ±1 terms cancel, leaving -delta·sqrt(sin(π(1-x)²)). This is 0 at both x = 0 and
        // x = 1.
        return 1 - delta * Mathf.Sqrt(Mathf.Sin(Mathf.PI * Mathf.Pow(1 - x, 2))) - 1;
    }
}
