/*
 * Shows XP coming out of a chest. If the chest is inactive, the first call activates it, waits
 * half a second and calls itself again. The next call spawns one sprite per 5 XP at a random tilt,
 * spread over about a second. It also adds a total-XP sprite scaled by the amount and counts the
 * child Text up to the total.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class XPChest : MonoBehaviour {
    public GameObject xpFromChestModel, totalXPFromChestModel;
    public Transform xpParent, xpEmitter, totalXPEmitter;
    public float spawnAngle;
    public Vector2 xpScaleBounds;

    public void SpawnXP(int XPToSpawn) {
        if (!this.gameObject.activeSelf) {
            this.gameObject.SetActive(true);
            base.StartCoroutine(this.WaitAndSpawn(XPToSpawn));
        }
        else
            base.StartCoroutine(this.SpawnXPCR(XPToSpawn / 5));
    }

    private IEnumerator WaitAndSpawn(int xp) {
        yield return new WaitForSeconds(0.5f);
        this.SpawnXP(xp);
    }

    private IEnumerator SpawnXPCR(int number) {
        float counter = 0, delay = 1f / number;
        int index = 0;

        xpParent.gameObject.SetActive(false);
        xpParent.gameObject.SetActive(true);
        Transform totalXP = Instantiate(this.totalXPFromChestModel, this.totalXPEmitter.position, Quaternion.identity, this.xpParent).transform;
        // Scale is linear in the total: 5 XP maps to xpScaleBounds.x and 60 XP to xpScaleBounds.y.
        // For example, 12 sprites (60 XP) gives exactly y, and larger totals go past y.
        totalXP.localScale = Vector3.one * (((number * 5) - 5) / 55f * (this.xpScaleBounds.y - this.xpScaleBounds.x) + this.xpScaleBounds.x);
        totalXP.GetComponent<Animator>().speed = 0.333f;
        this.StartCoroutine(this.IncrementTextXP(this.GetComponentInChildren<Text>(), number * 5));

        while (index < number) {
            // A sprite spawns on the first frame and again each time the counter reaches the
            // delay, then resets. This means at most one sprite per frame.
            counter = counter >= delay ? 0 : counter;
            if (counter == 0) {
                Instantiate(this.xpFromChestModel, this.xpEmitter.position, Quaternion.Euler(Vector3.forward * Random.Range(-this.spawnAngle, this.spawnAngle)), this.xpParent);
                index++;
            }
            counter += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator IncrementTextXP(Text text, int number) {
        // step is the count per second, so the text reaches number after 0.75 s. The final
        // assignment writes the exact total, because the cast truncates.
        float counter = 0, delay = 0.75f, step = number / delay;
        text.text = string.Format("{0} XP", 0);

        while (counter < delay) {
            text.text = string.Format("{0} XP", (int)(counter * step));
            counter += Time.deltaTime;
            yield return null;
        }
        text.text = string.Format("{0} XP", number);
    }
}
