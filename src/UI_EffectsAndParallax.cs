/*
 * Spawns decorative UI effects under set parent transforms. On Awake, flags choose which effects
 * to build: fireflies are created once per colour and side, and a glow object is prepared for
 * debris. Debris then runs in two ways. StartDebris turns on the glow's Attack animation and a
 * self-restarting coroutine that drops a few short-lived debris objects at random intervals until
 * StopDebris clears DebrisLoop. SuddenCollapse fires a one-off burst. StartDebris and StopDebris
 * both use GlowPrefabInst, so InitDebris must have created it first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_EffectsAndParallax : MonoBehaviour 
{

    public bool ActiveEffects;
    public bool ActiveDustZone;
    public bool ActiveFireflies;
    public bool ActiveDebris;
    public GameObject BranchPrefab;
    public GameObject DustZonePrefab;
    public GameObject DebrisPrefab;
    public GameObject GlowPrefab;
    public GameObject GlowPrefabInst;
    public GameObject[] DustPrefab;
    public GameObject[] FireflyPrefab_Layer1;
    public GameObject[] FireflyPrefab_Layer2;
    /// <summary>
    /// Indexed in step with the firefly prefab arrays: entry i is the colour suffix for the object
    /// spawned from prefab i.
    /// </summary>
    private static readonly List<string> FireflyColorName = new List<string> {
        "Blue",
        "Grey",
        "Purple",
        "Yellow"
    };
    public RectTransform FireflyParent_Layer1;
    public RectTransform FireflyParent_Layer2;
    public RectTransform DustParentTransform;
    public RectTransform DustZoneParentTransform;
    public RectTransform DebrisParentTransform;
    public int DebrisCount;
    public bool DebrisLoop;

    private void Awake() {
        // ActiveEffects is a master switch: with it off, none of the effects is created even if
        // its own flag is set.
        if (ActiveEffects) {
            if (ActiveDustZone) {
                InitDustZone();
            }

            if (ActiveFireflies) {
                InitFireflies();
            }

            if (ActiveDebris) {
                InitDebris();
            }
        }
    }

    public void ReinitEffects() {
        if (ActiveEffects && ActiveFireflies) {
            ReinitFireflies();
        }
    }

    private void InitDust() {
    }

    private void InitDustZone() {
    }

    private void InitFireflies() {
        // Fireflies are skipped in performance-friendly mode and whenever a palace controller
        // exists, so a reinit in those cases only removes them.
        if (MenuManager.PerformanceFriendlyMode || MenuManager.UIPalaceController != null) {
            return;
        }

        // The parent checks use Unity object truthiness, so destroyed parents count as missing.
        if (FireflyParent_Layer1 && FireflyParent_Layer2 && FireflyPrefab_Layer1 != null && FireflyPrefab_Layer2 != null) {
            // Each layer gets an unmirrored left copy and a right copy with x scale -1, which
            // mirrors it horizontally.
            InitFireflyParameters("Layer1_FireflyLeft_", "Layer1_FireflyRight_", FireflyColorName, FireflyParent_Layer1, FireflyPrefab_Layer1, Vector3.one, new Vector3(-1f, 1f, 1f));
            InitFireflyParameters("Layer2_FireflyLeft_", "Layer2_FireflyRight_", FireflyColorName, FireflyParent_Layer2, FireflyPrefab_Layer2, Vector3.one, new Vector3(-1f, 1f, 1f));
        }
    }

    private void InitFireflyParameters(string fireflyLeftName, string fireflyRightName, List<string> colorName, RectTransform layerParent, GameObject[] fireflyObjects, Vector3 leftScale,
        Vector3 rightScale) {
        // Reads indices 0 to 3 of both colorName and fireflyObjects, so each must hold at least
        // four entries. Four colours times two sides gives eight fireflies per layer and sixteen
        // in all.
        for (var i = 0; i < 4; i++) {
            InstantiateFirefly(fireflyLeftName, colorName[i], fireflyObjects[i], layerParent, leftScale);
            InstantiateFirefly(fireflyRightName, colorName[i], fireflyObjects[i], layerParent, rightScale);
        }
    }

    private void InstantiateFirefly(string chosenName, string chosenColor, GameObject chosenFirefly, RectTransform chosenParent, Vector3 chosenOrient) {
        var firefly = Instantiate(chosenFirefly, Vector3.zero, Quaternion.identity);
        // Names come out like Layer1_FireflyLeft_Blue.
        firefly.name = chosenName + chosenColor;
        // With worldPositionStays false, the firefly keeps its zero local position and sits at the
        // layer parent's origin.
        firefly.transform.SetParent(chosenParent, false);
        // Scale doubles as orientation, so (-1,1,1) flips the right-hand firefly.
        firefly.transform.GetComponent<RectTransform>().localScale = chosenOrient;
    }

    private void ReinitFireflies() {
        if (ActiveEffects && ActiveFireflies) {
            // Unity's Destroy takes effect at the end of the frame, so destroying children does
            // not disturb this enumeration. The old fireflies coexist with the new ones for that
            // frame.
            foreach (RectTransform child in FireflyParent_Layer1) {
                Destroy(child.gameObject);
            }

            foreach (RectTransform child in FireflyParent_Layer2) {
                Destroy(child.gameObject);
            }

            InitFireflies();
        }
    }

    public void InitDebris() {
        if (GlowPrefab && DebrisPrefab && DebrisParentTransform != null) {
            if (MonoSingleton<SoundManager>.instanceExists) {
                SoundManager.StopSound(TypeAudioSource.MFXLoop);
            }

            // Clearing the flag means a CreateDebris chain that is still running will not restart
            // after its current pass.
            DebrisLoop = false;
            // StartDebris and StopDebris drive the Animator on this instance, so they depend on
            // this guard having passed.
            GlowPrefabInst = Instantiate(GlowPrefab, new Vector3(), Quaternion.identity);
            GlowPrefabInst.name = "Glow_Prefab";
            GlowPrefabInst.transform.SetParent(DebrisParentTransform, false);
            GlowPrefabInst.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, 1536f);

            // The true argument includes inactive children, so images on hidden children are
            // tinted as well.
            foreach (var img in GlowPrefabInst.GetComponentsInChildren<Image>(true)) {
                img.color = new Color32(0x33, 0x00, 0x00, 0xFF);
            }
        }
    }

    public void SuddenCollapse() {
        StartCoroutine(SuddenCollapseCR());
    }

    IEnumerator SuddenCollapseCR() {
        // Forty pieces, yielding one frame whenever i is a multiple of 4. That gives one piece on
        // the first frame, then four per frame, with the last three (37 to 39) spawned after the
        // tenth yield.
        for (var i = 0; i < 40; i++) {
            var DebrisInst = Instantiate(DebrisPrefab, new Vector3(Random.Range(0, 4), Random.Range(0, 4), 0f), Quaternion.identity);
            DebrisInst.name = "Debris_Prefab" + DebrisCount;
            DebrisInst.transform.SetParent(DebrisParentTransform);
            // This replaces the Instantiate position with a world position spread over ±3 on both
            // axes at z 90.
            DebrisInst.transform.position = new Vector3(Random.Range(-3f, 3f), Random.Range(-3f, 3f), 90f);
            foreach (var particleSystem in DebrisInst.GetComponentsInChildren<ParticleSystem>(true)) {
                var main = particleSystem.main;
                // Every particle system, inactive ones included, plays at double speed within the
                // 2 s lifetime below.
                main.simulationSpeed = 2f;
            }

            Destroy(DebrisInst, 2f);
            if (i % 4 == 0) {
                yield return null;
            }
        }
    }

    public void StartDebris() {
        if (ActiveEffects && ActiveDebris) {
            // Requires GlowPrefabInst from InitDebris. The Attack bool stays on until StopDebris
            // clears it.
            DebrisCount = 0;
            DebrisLoop = true;
            GlowPrefabInst.GetComponent<Animator>().SetBool("Attack", true);
            SoundManager.PlayClip(SoundManager.Match_debris);
            // Each CreateDebris pass starts the next one while DebrisLoop is true, so one call
            // keeps debris falling until StopDebris.
            StartCoroutine(CreateDebris());
        }
        else {
            MissingPrefab("GlowPrefabInst");
        }
    }

    public void StopDebris() {
        if (ActiveEffects && ActiveDebris) {
            // Fades the looping audio over 1 s. The running CreateDebris pass finishes its waits
            // and then does not restart.
            SoundManager.StopSoundWithFade(TypeAudioSource.MFXLoop, 1f);
            DebrisLoop = false;
            GlowPrefabInst.GetComponent<Animator>().SetBool("Attack", false);
        }
        else {
            MissingPrefab("GlowPrefabInst");
        }
    }

    IEnumerator CreateDebris() {
        if (DebrisCount < 10) {
            // Random.Range with ints excludes the upper bound, giving 0 to 3. Each piece lives 4 s
            // and is followed by a random 0.1 to 1 s wait.
            for (var i = 0; i < Random.Range(0, 4); i++) {
                if (DebrisPrefab != null) {
                    DebrisCount++;
                    var DebrisInst = Instantiate(DebrisPrefab, new Vector3(Random.Range(0, 4), Random.Range(0, 4), 0f), Quaternion.identity);
                    DebrisInst.name = "Debris_Prefab" + DebrisCount;
                    DebrisInst.transform.SetParent(DebrisParentTransform);
                    // The horizontal spread here is ±2, narrower than the ±3 used by
                    // SuddenCollapse.
                    DebrisInst.transform.position = new Vector3(Random.Range(-2f, 2f), Random.Range(-3f, 3f), 90f);
                    Destroy(DebrisInst, 4f);
                    DebrisCount--;
                }
                else {
                    MissingPrefab("DebrisPrefab");
                }

                yield return new WaitForSeconds(Random.Range(0.1f, 1f));
            }
        }

        // A fresh coroutine instance is started rather than looping in place.
        if (DebrisLoop) {
            StartCoroutine(CreateDebris());
        }
    }

    /// <summary>
    /// Only logs; the caller carries on.
    /// </summary>
    public void MissingPrefab(string missingPrefab) {
        Debug.Log(missingPrefab + " missing");
    }
}
