/*
 * Plays reward animations: XP balls fly from an emitter to the profile badge, amethyst balls fly
 * to a money counter, and bank balls fly to a purchase target. SpawnNow and WaitAndSpawn start
 * SpawnXPCR, which waits until SetEmitterProperties has picked and filled in the emitter, then
 * calls SpawnXP. SpawnXP creates inactive balls, and ActivateBalls releases them one at a time.
 * Each XPBall then calls back here when it arrives and when it dies, and the last ball's birth and
 * death restore the emitter, badge and baselines. The screen blocker is shared state: it stays
 * active for the whole run (GivingXP), and Yield finally hides it and fires OnEnd once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class XPAnims : MonoBehaviour {
    /// <summary>
    /// Set to false when SpawnXPCR starts, and back to true in Awake and in OnLastBallDeath.
    /// </summary>
    public static bool Available { get; private set; }
    public GameObject successUnlock;
    public GameObject profilePage;
    public GameObject bankPage;
    public UnlockedSecretVizir unlockedSecretVizir;
    public GameObject levelUp;
    public Transform target;
    public Transform targetAmethysts;
    public Transform targetAmethystProfile;
    public Transform targetAds;
    public Text profileAmethystText;
    public GameObject ballParent, xpBallModel;
    public UI_ProfilButton profileButton;
    public GameObject defaultEmitter;
    public GameObject duelEmitter;
    private GameObject emitter;
    public GameObject emitterDestructionFX;
    private GameObject amethystEmitter;
    public GameObject screenBlocker;
    /// <summary>
    /// Both rates are in balls per second: ActivateBalls waits 1/rate seconds between releases, so
    /// 10 gives 0.1 s and 50 gives 0.02 s.
    /// </summary>
    public float ballSpawnRate = 10, amethystSpawnRate = 50;
    /// <summary>
    /// SpawnXP uses integer division by this value to get the ball count, so 23 XP makes 4 balls.
    /// Each arriving XP ball then adds this amount to the count shown on the badge.
    /// </summary>
    public int xpValuePerBall = 5;
    private int amethystValuePerBall = 1;
    public float ballSpeed = 5.5f;
    private Animator emitterAnim;
    private Text emitterText;
    private string nextXPString;
    private bool emitterSet;
    private bool adsMode;
    public Action OnEnd { get; set; }
    public Action OnDuelXPEnd { get; set; }
    public bool WaitingToGrantXP { get; set; }
    public bool GivingXP { get { return this.screenBlocker.activeInHierarchy; } }
    public bool WaitingToLevelUp { get; set; }
    public bool LevellingUp { get; set; }
    public bool ReapingRewards { get; set; }
    public bool Busy { get { return this.WaitingToGrantXP || this.GivingXP || this.WaitingToLevelUp || this.LevellingUp || this.ReapingRewards; } }
    private eStatus emitterStatus;
    private bool restoreUpdatesAfter;
    /// <summary>
    /// Holds the XP shown on the badge within the current level. SetTargetProperties seeds it from
    /// MenuManager.PlayerHadXP, and each arriving ball advances it.
    /// </summary>
    public int xpSoFar;
    private XPBall[] currentBalls;
    private bool bankBallsActive, bankAborted;
    /// <summary>
    /// Bank run state. toSpawn can grow while a run is in progress. spawnRate is a number of frames
    /// per ball when positive, and a number of balls per frame yield when negative.
    /// </summary>
    private int toSpawn, spawnedSoFar, spawnRate, itemID;
    private List<XPBall> allSpawns;
    private XPBall lastBallToHaveSpawned;
    private bool endOfAmethystSpawn = true;


    public enum eStatus { normal, grey, hide }

    private void Awake() {
        XPAnims.Available = true;
    }

    public void UnlockSuccess(string descr) {
        GameObject unl = Instantiate(this.successUnlock, this.transform);
        unl.GetComponent<Unlockable>().Text = descr;
    }

    /// <summary>
    /// In "ads" mode nothing is saved here, because each ball saves its own XP on arrival. In other
    /// modes, badge updates are frozen and all the XP is saved at once, so the balls only replay a
    /// gain that is already stored. nextXPString is "+N\nXP", or empty when nextXP is 0 or less.
    /// </summary>
    public void SpawnNow(string mode, int grantedXP, int nextXP, GameObject goFrom, eStatus status) {
        this.screenBlocker.gameObject.SetActive(true);
        this.emitter = goFrom;
        this.emitterStatus = status;
        if (mode == "ads") {
            this.adsMode = true;
        } else {
            this.profileButton.AllowUpdates = false;
            SaveManager.ExperienceAdd(grantedXP);
            this.nextXPString = nextXP > 0 ? "+" + nextXP + "\nXP" : string.Empty;
            this.adsMode = false;
        }
        this.StartCoroutine(this.SpawnXPCR(mode, grantedXP));
    }

    public void WaitAndSpawn(string mode, int grantedXP) {
        // With the emitter cleared, SpawnXPCR keeps waiting until SetEmitterProperties assigns
        // one. WaitingToGrantXP stays true until SpawnXP clears it.
        this.emitter = null;
        this.WaitingToGrantXP = true;
        this.emitterStatus = eStatus.normal;
        StartCoroutine(this.SpawnXPCR(mode, grantedXP, true));
    }

    private IEnumerator SpawnXPCR(string mode, int grantedXP, bool waitABit = false) {
        Available = false;
        this.emitterSet = false;
        this.StartCoroutine(this.SetEmitterProperties(mode, grantedXP));
        this.SetTargetProperties();
        // Polls once per frame until the emitter exists, is active in the hierarchy and has had
        // its text and animator set up.
        while (this.emitter == null || !this.emitter.activeInHierarchy || !this.emitterSet)
            yield return null;
        if (waitABit)
            yield return new WaitForSeconds(0.33f);
        this.SpawnXP(grantedXP);
    }

    private IEnumerator SetEmitterProperties(string mode, int grantedXP) {
        // Removing the "_lobby" suffix lets the lobby variants of each mode share the same
        // branches.
        mode = mode.Replace("_lobby", string.Empty);

        if (mode == "skipToDuels") {
            this.emitter = this.duelEmitter;

        } else if (mode == "skipToAdventure") {
            // Waits until both adventure level lists are filled and the entry at WasQuestNumber
            // exists.
            while (MenuManager.UIMainController.m_adventureSimpleLevelsScripts.Count == 0 || MenuManager.UIMainController.m_adventureBinaryLevelsScripts.Count == 0 || MenuManager.UIMainController.m_adventureSimpleLevelsScripts[MenuManager.WasQuestNumber] == null)
                yield return null;

            // questSolo decides whether the XP label comes from the simple level list or from the
            // binary one.
            if (SaveManager.SettingsSaveInfo.questSolo)
                this.emitter = MenuManager.UIMainController.m_adventureSimpleLevelsScripts[MenuManager.WasQuestNumber].thisLeveltXp.gameObject;
            else
                this.emitter = MenuManager.UIMainController.m_adventureBinaryLevelsScripts[MenuManager.WasQuestNumber].thisLeveltXp.gameObject;

        } else if (mode == "skipToSecrets") {
            while (Secrets_Manager.SecretList[MenuManager.WasQuestNumber] == null)
                yield return null;

            this.emitter = Secrets_Manager.SecretList[MenuManager.WasQuestNumber].xpText.gameObject;
            Secrets_Manager.SecretList[MenuManager.WasQuestNumber].jumpToEndButton.GetComponent<Animator>().enabled = true;
        }

        this.emitterAnim = this.emitter.GetComponent<Animator>();
        this.emitterText = this.emitter.GetComponent<Text>();

        // In duel mode the emitter text is captured later, when OnLastBallBirth runs OnDuelXPEnd.
        // In adventure mode it is read now, before the status branch below overwrites it.
        if (mode == "skipToDuels")
            this.OnDuelXPEnd = () => { this.nextXPString = emitterText.text; };
        if (mode == "skipToAdventure")
            this.nextXPString = emitterText.text;

        // Status picks the emitter label: normal shows the granted amount, grey shows nextXPString
        // and hide empties it. Ads mode leaves the label unchanged.
        if (mode != "ads") {
            if (this.emitterStatus == eStatus.normal) {
                this.emitterText.text = "+" + grantedXP + "\nXP";

            } else if (this.emitterStatus == eStatus.grey) {
                this.emitterText.text = this.nextXPString;

            } else if (this.emitterStatus == eStatus.hide) {
                this.emitterText.text = string.Empty;
            }
        }
        // Releases the wait loop in SpawnXPCR.
        this.emitterSet = true;
    }

    private void SetTargetProperties() {
        // Puts the badge back to the values from before the reward (level, XP, level maximum,
        // money), so the balls can count it up from there.
        this.profileButton.ForceUpdate(MenuManager.PlayerWasLevel, MenuManager.PlayerHadXP, SaveManager.GetMaxXPByLevel(MenuManager.PlayerWasLevel), MenuManager.PlayerHadMonies);
        this.xpSoFar = MenuManager.PlayerHadXP;
    }


    /// <summary>
    /// OnLastAmethystDeath reads restoreUpdatesAfter and endOfAmethystSpawn when the last amethyst
    /// ball dies.
    /// </summary>
    public void SpawnAmethysts(int amethystsToSpawn, GameObject aEmitter = null, bool restoreUpdatesAfter = false, bool endOfAmethystSpawn = true) {
        this.screenBlocker.gameObject.SetActive(true);
        this.profileButton.AllowUpdates = false;
        this.restoreUpdatesAfter = restoreUpdatesAfter;
        this.endOfAmethystSpawn = endOfAmethystSpawn;
        this.amethystEmitter = aEmitter == null ? this.defaultEmitter : aEmitter;
        this.SpawnXP(amethystsToSpawn, this.amethystEmitter, true);
    }

    public void SpawnXP(int xpToSpawn, GameObject xpEmitter = null, bool amethysts = false, Animator xpAnim = null) {
        this.WaitingToGrantXP = false;
        this.screenBlocker.gameObject.SetActive(true);
        int divider = (amethysts ? this.amethystValuePerBall : this.xpValuePerBall);
        int ballsToSpawn = xpToSpawn / divider;

        if (xpEmitter != null) {
            this.emitter = xpEmitter;
            this.SetTargetProperties();
        }

        // A caller-supplied animator replaces the emitter animator and hides the emitter label.
        if (xpAnim != null) {
            this.emitterStatus = eStatus.hide;
            this.emitterAnim = xpAnim;
        }

        if (this.emitter == null)
            this.emitter = this.defaultEmitter;
        // The "Off" trigger is skipped in ads mode, and OnLastBallBirth likewise leaves the
        // emitter alone in that mode.
        if (this.emitterAnim != null && !this.adsMode)
            this.emitterAnim.SetTrigger("Off");
        if (!amethysts)
            Instantiate(this.emitterDestructionFX, this.emitter.transform.position, Quaternion.identity, this.transform);

        // Balls are created inactive at the emitter, and ActivateBalls turns them on later.
        this.currentBalls = new XPBall[ballsToSpawn];

        for (int i = 0; i < this.currentBalls.Length; i++)
            this.currentBalls[i] = this.InstantiateBall(amethysts, i);
        // With no XP balls there would be no last ball to fire the end callbacks, so both are
        // called directly. Zero amethysts instead reach ActivateBalls with an empty array, which
        // calls Yield.
        if (ballsToSpawn == 0 && !amethysts) {
            this.OnLastBallBirth();
            this.OnLastBallDeath();
        } else
            this.StartCoroutine(this.ActivateBalls());
    }

    private XPBall InstantiateBall(bool amethysts, int index, bool bankBall = false, GameObject bankEmitter = null, Transform bankTarget = null) {
        Vector3 origin = (bankBall ? bankEmitter : (amethysts ? this.amethystEmitter : this.emitter)).transform.position;
        XPBall currentBall = GameObject.Instantiate(this.xpBallModel, origin, Quaternion.identity, this.ballParent.transform).GetComponent<XPBall>();
        currentBall.gameObject.SetActive(false);
        currentBall.gameObject.name = "ball " + (index + 1);
        if (amethysts)
            currentBall.GetComponent<Canvas>().sortingLayerName = "TopAnims";

        currentBall.isAmethyst = amethysts;
        currentBall.isBankBall = bankBall;
        currentBall.adsMode = (amethysts ? false : this.adsMode);
        // Target order: a bank ball goes to the given bank target; an ads ball goes to targetAds;
        // an amethyst goes to the profile-page target if that page is active, otherwise to
        // targetAmethysts; any other XP ball goes to target.
        currentBall.target = (bankBall ? bankTarget : (currentBall.adsMode ? this.targetAds : (amethysts ? (this.profilePage.activeInHierarchy ? this.targetAmethystProfile : this.targetAmethysts) : this.target)));
        currentBall.xpAnims = this;
        currentBall.speed = ballSpeed;
        return currentBall;
    }

    private IEnumerator ActivateBalls() {
        if (Utils.IsNullOrEmpty(this.currentBalls)) {
            Yield();
            yield break;
        }

        // The rate comes from the first ball, so the whole array uses one rate: amethyst at 50 per
        // second, XP at 10 per second.
        float delay = 1 / (currentBalls[0].isAmethyst ? this.amethystSpawnRate : this.ballSpawnRate), counter = 0;
        int ballIndex = 0;

        while (ballIndex < this.currentBalls.Length) {
            counter += Time.deltaTime;
            // The counter resets to 0 rather than subtracting the delay, so at most one ball is
            // released per frame and leftover time is dropped.
            if (counter >= delay) {
                counter = 0;
                this.currentBalls[ballIndex].gameObject.SetActive(true);
                this.currentBalls[ballIndex].Birth();
                // Only the final ball is flagged. XPBall uses the flag to trigger the last-birth
                // and last-death callbacks.
                if (ballIndex == this.currentBalls.Length - 1)
                    this.currentBalls[ballIndex].lastBall = true;
                ballIndex++;
            }
            yield return null;
        }
    }

    public void OnAnyBallReachingTarget(XPBall xpBall) {
        SoundManager.PlayClip(SoundManager.Menu_xpGained, 0f);

        // Outside ads mode the saved XP is already updated, so only a local counter advances. For
        // example, with a level maximum of 100, a count of 95 plus 5 reaches 100, wraps to 0 and
        // raises PlayerWasLevel by one. In ads mode each ball saves its XP, and a level-up is
        // detected by comparing the saved level before and after.
        if (!adsMode) {
            this.xpSoFar += this.xpValuePerBall;
            if (xpSoFar >= SaveManager.GetMaxXPByLevel(MenuManager.PlayerWasLevel)) {
                xpSoFar = 0;
                MenuManager.PlayerWasLevel++;
                LevelUp();
            }
            this.profileButton.ForceUpdate(MenuManager.PlayerWasLevel, xpSoFar, SaveManager.GetMaxXPByLevel(MenuManager.PlayerWasLevel), -1);
        }

        else {
            int lvlBeforeIncrement = SaveManager.PlayerSaveInfo.playerLevel;

            SaveManager.ExperienceAdd(this.xpValuePerBall);
            if (SaveManager.PlayerSaveInfo.playerLevel != lvlBeforeIncrement) {
                MenuManager.PlayerWasLevel = SaveManager.PlayerSaveInfo.playerLevel;
                LevelUp();
            }

            this.profileButton.UpdateXP(SaveManager.PlayerSaveInfo.playerLevel, SaveManager.PlayerSaveInfo.exp, SaveManager.StepLevelUp);
        }
    }

    public void LevelUp() {
        this.WaitingToLevelUp = true;
        this.StartCoroutine(DoLevelUpCR());
    }

    /// <summary>
    /// Waits for the secret unlock and the success bubble to finish. If the level-up panel is still
    /// showing from an earlier level, the new animation is queued until the panel closes.
    /// </summary>
    private IEnumerator DoLevelUpCR() {
        while (this.unlockedSecretVizir.Busy)
            yield return null;

        while (MenuManager.UIMainController.successNotification.bubbleTextSuccess.gameObject.activeInHierarchy)
            yield return null;

        if (this.levelUp.activeSelf)
            this.StartCoroutine(WaitForNextLevelUp());
        else {
            this.WaitingToLevelUp = false;
            this.LevellingUp = true;
            // PlayerWasLevel is read when the animation starts, so a queued level-up shows the
            // level current at that moment.
            this.levelUp.GetComponent<LevelUpAnim>().StartAnimation(MenuManager.PlayerWasLevel);
        }
    }

    private IEnumerator WaitForNextLevelUp() {
        this.WaitingToLevelUp = true;
        while (this.levelUp.activeSelf)
            yield return null;
        this.WaitingToLevelUp = false;
        this.LevellingUp = true;
        this.levelUp.GetComponent<LevelUpAnim>().StartAnimation(MenuManager.PlayerWasLevel);
    }

    public void OnAnyBallDeath(XPBall xpBall) {
        Destroy(xpBall.gameObject);
    }

    /// <summary>
    /// Runs when the last ball is released. It restores the emitter label to nextXPString and fires
    /// "On" for normal status or "Back" for grey; hide gets no trigger.
    /// </summary>
    public void OnLastBallBirth() {
        if (this.adsMode)
            return;

        if (this.OnDuelXPEnd != null) {
            this.OnDuelXPEnd();
            this.OnDuelXPEnd = null;
        }

        if (this.emitterText != null)
            this.emitterText.text = this.nextXPString;
        if (this.emitterAnim != null) {
            if (this.emitterStatus == eStatus.normal)
                this.emitterAnim.SetTrigger("On");
            if (this.emitterStatus == eStatus.grey)
                this.emitterAnim.SetTrigger("Back");
        }
        // Clearing the animator stops a later SpawnXP from sending "Off" to this emitter again.
        this.emitterAnim = null;
    }

    /// <summary>
    /// Turns badge updates back on, refreshes the badge and the menu's level texts, and resets the
    /// "was/had" baseline to the saved values for the next reward.
    /// </summary>
    public void OnLastBallDeath() {
        this.profileButton.AllowUpdates = true;
        MenuManager.UpdateExperience();

        MenuManager.GrantedXP = 0;
        // The next SetTargetProperties seeds the badge from these baselines, so they must match
        // the save before another reward starts.
        MenuManager.PlayerWasLevel = SaveManager.PlayerSaveInfo.playerLevel;
        MenuManager.PlayerHadXP = SaveManager.PlayerSaveInfo.exp;
        this.adsMode = false;

        XPAnims.Available = true;
        Yield();
    }

    public void OnLastAmethystDeath() {
        this.ReapingRewards = false;
        if (this.restoreUpdatesAfter) {
            this.profileButton.AllowUpdates = true;
            MenuManager.UIMainController.Actualise_Money_UI(true);
        }

        // At the end of a sequence the money baseline comes from the save. Partway through, it
        // comes from what the badge shows, so the next batch continues from the displayed amount.
        if (this.endOfAmethystSpawn) {
            MenuManager.PlayerHadMonies = SaveManager.PlayerSaveInfo.virtualMoney;
            MenuManager.UIMainController.Actualise_Money_UI(true);
        } else {
            MenuManager.PlayerHadMonies = MenuManager.UIMainController.profilButton.GetDisplayedMonies();
        }

        this.Yield();
    }

    public void OnAmethystReachingTarget(XPBall xPBall) {
        SoundManager.PlayClip(SoundManager.Menu_amethystGained, 0f);
        this.profileButton.ForceUpdate(this.amethystValuePerBall);
        if (this.profilePage.activeInHierarchy)
            this.profileAmethystText.text = (int.Parse(this.profileAmethystText.text) + 1).ToString();
    }

    /// <summary>
    /// OnEnd is cleared after it runs, so a single callback never fires twice.
    /// </summary>
    private void Yield() {
        this.screenBlocker.gameObject.SetActive(false);
        if (this.OnEnd != null) {
            this.OnEnd();
            this.OnEnd = null;
        }
    }


    /// <summary>
    /// While a bank run is active, the new amount is added to that run and the rate is recomputed.
    /// The new emitter, target and itemID are not used in that case.
    /// </summary>
    public void SpawnInBank(int amethystQuantity, GameObject emitter, Transform target, int itemID) {
        if (!this.bankBallsActive)
            this.StartCoroutine(this.SpawnInBankCR(amethystQuantity, emitter, target, itemID));
        else {
            this.toSpawn += amethystQuantity / this.amethystValuePerBall;
            this.SetBankSpawnRate();
        }
    }

    private IEnumerator SpawnInBankCR(int amethystQuantity, GameObject emitter, Transform target, int itemID) {
        this.screenBlocker.gameObject.SetActive(true);
        this.itemID = itemID;
        this.bankBallsActive = true;
        this.bankAborted = false;
        this.allSpawns = new List<XPBall>();
        this.lastBallToHaveSpawned = null;
        this.toSpawn = amethystQuantity / this.amethystValuePerBall;
        this.spawnedSoFar = 0;
        this.SetBankSpawnRate();
        // For rate -1 the counter starts at 0 and reaches 1 after the first ball, so every ball
        // yields a frame. For -2 it starts at 1, so the first ball yields and then every second
        // ball does.
        int frameSkipCounter = Mathf.Abs(this.spawnRate) - 1;

        while (this.spawnedSoFar < this.toSpawn) {
            this.spawnedSoFar++;
            XPBall ball = InstantiateBall(true, this.spawnedSoFar, true, emitter, target);

            // The ball numbered toSpawn - 1, the next-to-last created, is the one whose arrival
            // ends the purchase.
            if (this.spawnedSoFar == this.toSpawn - 1)
                this.lastBallToHaveSpawned = ball;

            this.allSpawns.Add(ball);
            ball.gameObject.SetActive(true);
            ball.Birth();

            if (this.spawnRate > 0) {
                // With a positive rate the run waits that many frames between balls. It waits only
                // while more than one ball remains.
                if (this.spawnedSoFar < this.toSpawn - 1)
                    for (int i = 0; i < this.spawnRate; i++)
                        yield return null;

            } else if (this.spawnRate < 0) {
                frameSkipCounter++;
                if (frameSkipCounter >= -this.spawnRate) {
                    frameSkipCounter = 0;
                    yield return null;
                }
            }
            if (this.bankAborted)
                break;
        }
        this.bankBallsActive = false;
        this.allSpawns = null;
    }

    /// <summary>
    /// The rate depends on how many balls remain, so adding balls mid-run speeds it up. For
    /// example, 8 remaining waits 3 frames per ball, while 300 remaining releases two balls per
    /// frame.
    /// </summary>
    private void SetBankSpawnRate() {
        int remainder = this.toSpawn - this.spawnedSoFar;
        if (remainder <= 10)
            this.spawnRate = 3;
        else if (remainder <= 25)
            this.spawnRate = 2;
        else if (remainder <= 100)
            this.spawnRate = 1;
        else if (remainder <= 250)
            this.spawnRate = -1;
        else if (remainder <= 500)
            this.spawnRate = -2;
        else
            this.spawnRate = -3;
    }

    public void OnBankBallReachingTarget(XPBall ball) {
        if (this.bankAborted)
            return;

        SoundManager.PlayClip(SoundManager.Menu_amethystGained, 0f);
        // The designated ball's arrival stops the purchase animation, re-enables the badge,
        // refreshes money and lowers iapBank.Money by one. Every other arrival raises it by one.
        // After an abort, arrivals are ignored.
        if (ball == this.lastBallToHaveSpawned) {
            MenuManager.UIMainController.iapBank.GetArticleByID(this.itemID).StopPurchaseAnimation();
            MenuManager.UIMainController.profilButton.AllowUpdates = true;
            MenuManager.UIMainController.Actualise_Money_UI(true);
            MenuManager.UIMainController.iapBank.Money--;
            this.Yield();
        } else
            MenuManager.UIMainController.iapBank.Money++;
    }

    /// <summary>
    /// Returns false when no bank run is active. Otherwise it marks the run aborted, so the spawn
    /// loop and arrival handler stop, and makes every active ball end at once.
    /// </summary>
    private bool AbortBank() {
        if (!this.bankBallsActive)
            return false;

        this.bankAborted = true;
        MenuManager.UIMainController.Actualise_Money_UI(true);
        foreach (XPBall ball in this.allSpawns) {
            if (ball.gameObject.activeInHierarchy)
                ball.PrematureDeath();
        }
        return true;
    }
}
