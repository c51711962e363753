/*
 * Shows one player's move and attack gauges. Assign binds the gauge to its parent PlayerGauges and
 * a PlayerController, draws the vizir on the avatar, fills both gauges and decides whether the
 * gauge starts spun. UpdateGauges calls Parent.FindRelevantInfos, so Assign must have set Parent
 * first. Spin plays an animation only when the gauge's spun flag differs from the screen's spin
 * state, then flips the flag. Once GreyOutVizir sets grey, any Assign with keepGreyedIfSo returns
 * before changing anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerGauge : MonoBehaviour
{
    [System.Serializable]
    public class Gauge
    {
        public Image gauge, icon;
        public Text range;


        public void Empty(Sprite s, Material mat)
        {
            Empty(s, mat, CustomColors.necropalaceGrey);
        }

        /// <summary>
        /// This does not clear text or the icon sprite. It only sets the range text colour, the
        /// icon material and the gauge sprite, so it also serves to restore the active look.
        /// </summary>
        public void Empty(Sprite s, Material mat, Color col)
        {
            range.color = col;
            icon.material = mat;
            gauge.sprite = s;
        }

        /// <summary>
        /// Unlike Empty, this replaces both sprites and the range text, and scales the icon.
        /// </summary>
        public void Update(Sprite gauge, Sprite icon, int range, float iconScale)
        {
            this.gauge.sprite = gauge;
            this.icon.sprite = icon;
            this.range.text = range.ToString();
            this.icon.gameObject.GetComponent<RectTransform>().localScale = Vector3.one * iconScale;
        }
    }

    public VizirAvatarController vizir;
    public Image aura;

    public Sprite gaugeMove, gaugeAttack, gaugeOff;
    public Sprite regularAttackIcon, regularMoveIcon;

    public PlayerGauge.Gauge attackGauge, moveGauge;

    public Material disabledMaterial;

    bool spun, grey;

    public PlayerController Player { get; private set;  }
    PlayerGauges Parent { get; set;  }

    public void Assign(PlayerGauges pg, PlayerController pc, int moveRange, int attackRange,bool keepGreyedIfSo )
    {
        if (grey && keepGreyedIfSo)
            return;

        Parent = pg;
        aura.gameObject.SetActive(false);

        // Parent and the aura are already set when this check fails, so a null controller still
        // updates them.
        if (pc == null)
        {
            Debug.LogError("Player Controller for player gauge is null!");
            return;
        }

        Player = pc;
        vizir.ShowBust = false;
        vizir.ApplySkin(pc.Vizir);

        UpdateGauges(pc.currentOccupiedSquare, moveRange, attackRange);

        // && binds tighter than ||, so the screen's spin alone makes the gauge spun. The
        // Duel part applies only to a non-zero team, locally, before any move.
        spun = MenuManager.UIPalaceController.ScreenIsSpun || MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.Team != 0 && GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Local && MonoSingleton<GameManager>.instance.PalaceController.NbMoves == 0;

        // A speed of 100 makes the spin finish at once, so the gauge simply appears spun.
        if (spun && !keepGreyedIfSo)
        {
            GetComponent<Animator>().speed = 100;
            GetComponent<Animator>().SetTrigger("spin");
        }

    }

    public void Spin()
    {
        // Both branches mean the gauge already matches the screen, so nothing plays.
        if ((spun && MenuManager.UIPalaceController.ScreenIsSpun ) || (!spun && !MenuManager.UIPalaceController.ScreenIsSpun))
            return;
        GetComponent<Animator>().speed = 1;
        GetComponent<Animator>().SetTrigger(spun ? "spinBack" : "spin");
        spun = !spun;
    }

    //So ugly but should be fine
    public void EmptyAttackGauge()
    {
        attackGauge.Empty(gaugeOff, disabledMaterial);
    }

    public void EmptyMoveGauge()
    {
        moveGauge.Empty(gaugeOff, disabledMaterial);
    }

    public void UpdateGauges(SquareController sc, int moveRange, int attackRange)
    {

        var tileInfo = Parent.FindRelevantInfos(sc);
        // A tile-specific sprite gets a smaller icon. With no attackSprite, regularAttackIcon is
        // drawn at scale 1. With one, that sprite is drawn at 0.7.
        attackGauge.Update (gaugeAttack, tileInfo.attackSprite == null ? regularAttackIcon : tileInfo.attackSprite, attackRange, tileInfo.attackSprite == null ? 1 : .7f); 
        moveGauge.Update(gaugeMove, tileInfo.moveSprite == null ? regularMoveIcon : tileInfo.moveSprite, moveRange, tileInfo.moveSprite == null ? 1 : .7f);

        // A range of 0 gets the off sprite, the disabled material and grey text. Any other range
        // gets the active sprite, no material and black text.
        if (attackRange == 0)
            attackGauge.Empty(gaugeOff, disabledMaterial);
        else
            attackGauge.Empty(gaugeAttack, null, Color.black);

        if (moveRange == 0)
            moveGauge.Empty(gaugeOff, disabledMaterial);
        else
            moveGauge.Empty(gaugeMove, null, Color.black);
    }

    public void SetPlayerActive(bool b)
    {
        aura.gameObject.SetActive(b);
    }

    public void GreyOutVizir()
    {
        attackGauge.Empty(gaugeOff, disabledMaterial);
        moveGauge.Empty(gaugeOff, disabledMaterial);
        // The aura is left as it is. Only the gauges and the avatar scale change.
        vizir.SetScale(1.75f);
        grey = true;
    }


}
