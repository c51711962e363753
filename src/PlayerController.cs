using System.Collections;
using UnityEngine;
using UnityEngine.UI;
#region MY_COMMENTS
// Prefab qui permet de définir les images d'un personnage ainsi que de gérer ses outils principaux
// A appeler dans une des class en haut de la GameManager !
#endregion

public class PlayerController : Photon.PunBehaviour
{
    public Image m_man;
    public Image m_enemySkin;
    public Image m_eyesClosed, m_eyesOpened, m_mouthOpened, m_mouthClosed, m_accessory1, m_accessory2;

    public RectTransform m_rectTransform;

    public GameObject vizirContainer;
    public GameObject outline;

    public Image m_manOutline, m_accessoryOutline1, m_accessoryOutline2;
    public GameObject illuminhati;

    [HideInInspector]
    public OrbsIdentifier player_orb;
    public ParticleSystem.MainModule orbParticle;
    public ParticleSystem otherParticle;

    public Image m_attackCross, m_moveCross;
    public Image m_aura;

    // Index ( = numéro ) du Vizir associé au Player
    [HideInInspector]
    public int m_vizirIndex;
    public int VizirIndex { get { return m_vizirIndex; } }

    //Récupération de l'Animator du PlayerController
    private Animator anim;
    public Animator Animator { get { return anim; } }

    // Vizir controlé par le joueur prefab Player
    private Vizir m_vizir;

    // Équipe : team 1 ou 2
    private int m_team = -1;
    /// <summary>
    /// -1 means not yet assigned; Start checks for it before the player joins the grid.
    /// </summary>
    public int Team { get { return m_team; } set { m_team = value; } }

    // nb de Vizirs dans l'équipe player / opponent
    private int m_playerNbOfTeam = -1;
    public int PlayerNbInTeam { get { return m_playerNbOfTeam; } set { m_playerNbOfTeam = value; } }
    public bool IsLocalPlayer { get; set; }
    /// <summary>
    /// Falls back to the first entry of VizirManager.Vizirs while no skin has been attributed.
    /// </summary>
    public Vizir Vizir { get { return m_vizir == null ? VizirManager.Vizirs[0] : m_vizir; } }
    // Info si le personnage est en déplacement.
    private bool m_isMoving;
    public ParticleSystem m_movingPs;
    public bool IsMoving { get { return m_isMoving; } }

    // Info si le personnage a déjà lancé son End (plus besoin d'en relancer un).
    private bool m_alreadyEnded;

    public ParticleSystem featherParticles;

    public bool IsMine { get; set; }
    public bool IsSecondary { get; set; }

    #region VISIBILITY
    public bool Visible
    {
        get { return visible; }
        set
        {
            visible = value;
            UpdateVisibility();
        }
    }
    private bool visible = true;
    #endregion

    public bool Enlarging { get; private set; }
    public bool InPortal { get; private set; }

    public bool Moving { get; set; }

    public Animator compressionWave;

    public bool isPreview;
    [HideInInspector]
    public SquareController currentOccupiedSquare;

    private bool currentlyBlinking;
    private Coroutine blinkCoroutine;

    public Transform orbParent;

    #region EITHER AWAKE OR START, YOU KNOW
    // Appelé lors de l'instanciation de la prefab.
    void Awake()
    {
        // Preview instances are display-only and skip all network setup.
        if (isPreview)
            return;

        if (GameManager.Online)
        {
            // Expects exactly three items: user id, team and number in team. Otherwise Team stays
            // -1 and Start logs the error.
            if (photonView.instantiationData == null || photonView.instantiationData.Length != 3)
            {
                Debug.LogError("Instantiation Data problem");
                return;
            }

            IsLocalPlayer = (string)photonView.instantiationData[0] == PhotonNetwork.player.UserId;
            // Runs for every instantiated player, remote ones included, so each user id is added
            // once per player object.
            NetworkManager.UserIdList.Add((string)photonView.instantiationData[0]);
            Team = (int)photonView.instantiationData[1];
            PlayerNbInTeam = (int)photonView.instantiationData[2];
        }

        Enlarging = false;
    }

    // Appelé lors du premier éveil de la scène.
    void Start()
    {
        // anim is set here, not in Awake, so Blink checks it for null in case it runs before
        // Start.
        anim = GetComponent<Animator>();

        if (isPreview)
        {
            if(!currentlyBlinking)
                blinkCoroutine = StartCoroutine(Blink());
            return;
        }

        // Both values come from the instantiation data online, or from an outside setter offline,
        // before Start.
        if (m_team == -1 || m_playerNbOfTeam == -1)
        {
            Debug.LogError("Team or nbPlayer non initialized");
            Debug.LogWarning("Check there is no PlayerController prefab on scene (should not be present or active)");
        }
        else
        {
            // Vise à ce que le player ne s'initialise qu'une fois la grille est crée (avec WaitForGridReady).
            StartCoroutine(WaitForGridReady());

            // The blink loop starts only for a correctly initialised player; previews start theirs
            // above.
            blinkCoroutine = StartCoroutine(Blink());
        }

    }

    void OnEnable()
    {
        // Child 2 is assumed to carry an Animator. Resetting it to "default" on enable and disable
        // keeps it from resuming mid-animation.
        if (transform.GetChild(2).gameObject.GetComponent<Animator>().gameObject.activeInHierarchy)
            transform.GetChild(2).gameObject.GetComponent<Animator>().SetTrigger("default");
        if (isPreview && !currentlyBlinking && gameObject.activeInHierarchy)
        {
            blinkCoroutine = StartCoroutine(Blink());
        }

        if (illuminhati != null)
        {
            illuminhati.SetActive(MenuManager.IlluminatiMode);
            illuminhati.transform.localScale = Vector3.one;
        }
        else
        {
            Debug.LogError("Illuminhati not confirmed! Here is the path to the truth: ");
            Transform t = transform;
            string s = string.Empty;
            while (t != null)
            {
                s = s + "   > " + t.name + "\n";
                t = t.parent;
            }
            Debug.Log(s);
        }
    }

    void OnDisable()
    {
        if (transform.GetChild(2).gameObject.GetComponent<Animator>().gameObject.activeInHierarchy)
            transform.GetChild(2).gameObject.GetComponent<Animator>().SetTrigger("default");

        // Clears the flag so the next OnEnable can start a new blink loop without running two at
        // once.
        if (currentlyBlinking)
        {
            if (blinkCoroutine != null)
                StopCoroutine(blinkCoroutine);
            currentlyBlinking = false;
        }
    }


    void OnDestroy()
    {
        // Only the current player's hop is stopped. Every reference is checked because the manager
        // may already be destroyed during scene teardown.
        if (MonoSingleton<GameManager>.instanceExists && MonoSingleton<GameManager>.instance.PalaceController != null && MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer == this && MonoSingleton<GameManager>.instance.PalaceController.m_hopCoroutines != null)
            MonoSingleton<GameManager>.instance.PalaceController.m_hopCoroutines.WildStopCurrentHoping();
    }

    /// <summary>
    /// Waits one frame at a time through three stages: manager, palace controller, then grid.
    /// InitPlayer only runs once the grid exists.
    /// </summary>
    private IEnumerator WaitForGridReady()
    {
        // attend que le game manager soit prêt
        while (!MonoSingleton<GameManager>.instanceExists)
        {
            yield return null;
        }

        // attend que le PalaceController soit prêt
        while (MonoSingleton<GameManager>.instance.PalaceController == null)
        {
            yield return null;
        }

        // attend que la grille soit prête
        while (!(MonoSingleton<GameManager>.instance.PalaceController.GridInitialized))
        {
            yield return null;
        }

        MonoSingleton<GameManager>.instance.PalaceController.InitPlayer(this);
    }

    #endregion

    #region PRINCIPAL FUNCTIONS

    // Init du skin, set les spirtes et active/desactive en fonction
    // resetAccessories permet de changer l'ordre des accesoires (dans le cas d'un double perso)
    public void AttributeSkin(Vizir vizir, bool resetAccessories = false)
    {
        m_vizir = vizir;

        Vizir.Skin m_skin = vizir.skin;

        m_vizirIndex = vizir.index;

        // Fixe les images

        DefineSprite(m_man, m_skin.head);
        DefineSprite(m_enemySkin, m_skin.enemySkin);
        DefineSprite(m_eyesClosed, m_skin.eyesClosed);
        DefineSprite(m_eyesOpened, m_skin.eyesOpen);
        DefineSprite(m_mouthClosed, m_skin.mouthClosed);
        DefineSprite(m_mouthOpened, m_skin.mouthOpen);

        // On fixe les sprites des accessoires en fonction
        Sprite s = vizir.GetAccessorySprite(resetAccessories ? 1 : -1);
        Sprite s2 = vizir.GetOptionnalSprite(resetAccessories ? 0 : -1);
        // Swaps which sprite goes into which slot, so the outline below receives the swapped pair.
        if (vizir.invertAccessories)
        {
            Sprite t = s;
            s = s2;
            s2 = t;
        }
        DefineSprite(m_accessory1, s);
        DefineSprite(m_accessory2, s2);

        // Default face: mouth closed, eyes open. The animator toggles these during blinks and
        // speech.
        m_mouthOpened.gameObject.SetActive(false);
        m_eyesClosed.gameObject.SetActive(false);

        // On démarre les animators si c un mummy ou un beast
        LaunchAnimatorIfBeast(vizir);

        // Record si c mine ou non
        IsMine = !isPreview && (vizir == VizirManager.MainVizir || vizir == VizirManager.SecondaryVizir);
        // Only the secondary characters count as secondary, on either side.
        IsSecondary = !isPreview && (vizir == VizirManager.SecondaryVizir || vizir == VizirManager.SecondaryOpponent);

        //Move the eyes depending on the enemy type
        MoveEyesIfEnemy(vizir);

        // update l'ordre des éléments pour que ça soit cohérent
        FixOrder(vizir);

        // Beasts are drawn by m_enemySkin and its animator, so the head image is hidden.
        if (vizir.beast)
        {
            m_man.gameObject.SetActive(false);
            if (illuminhati)
                illuminhati.SetActive(false);
        }

        // For shadows the first accessory becomes the open-eyes sprite, and a separate closed-eyes
        // sprite is loaded.
        if (vizir.shadow || vizir.playableShadow)
        {
            if (m_accessory1.sprite != null && m_accessory1.sprite != VizirManager.EmptySprite)
            {
                m_eyesOpened.sprite = m_accessory1.sprite;
                m_accessory1.gameObject.SetActive(false);
                m_eyesClosed.sprite = vizir.GetClosedEyesIfShadow(resetAccessories ? 1 : -1);
            }
        }
        
        // Uses the sprites from before the shadow substitution, so the outline matches the head
        // and accessories.
        InitOutline(m_skin.head, s, s2);

        OffsetEyes();

        // On desactive et on active pour que les scripts d'animations se relancent normalement
        bool wasBlinking = currentlyBlinking;
        OnDisable();
        OnEnable();
        if (wasBlinking && !currentlyBlinking)
            blinkCoroutine = StartCoroutine(Blink());
    }

    public void InitOutline(
        Sprite head,
        Sprite acc,
        Sprite opt)
    {
        if(outline!= null)
        {
            DefineSprite(m_manOutline, head);
            DefineSprite(m_accessoryOutline1, acc);
            DefineSprite(m_accessoryOutline2, opt);
        }
    }

    public void SetOutline(bool activateOutline)
    {
        if (GameManager.GameMode == GameManager.eGameMode.Duel)
            outline.SetActive(activateOutline);
    }

    // Attribue les orbances pour le player
    public void AttributeOrb(OrbsIdentifier orb)
    {
        OrbsIdentifier o = Instantiate<OrbsIdentifier>(orb, orbParent.position, Quaternion.identity);
        o.transform.SetParent(orbParent, false);
        // The orb prefab is scaled up to 30; ActivateBall later sets it to 15 or 40.
        o.transform.localScale = Vector3.one * 30;

        player_orb = o;
    }

    // si l'image est null mets une image vide à la place et la désactive
    private void DefineSprite(Image img, Sprite s)
    {
        // An empty sprite replaces null so later code reading .sprite never gets null.
        img.gameObject.SetActive(s != null);
        img.sprite = s != null ? s : VizirManager.EmptySprite;
    }

    // modifie l'ordre des élements dans la hiérarchie pour pouvoir modifier l'ordre des éléments
    private void FixOrder(Vizir vizir)
    {
        int[] order;

        // Entry i of order is the sibling index given to images[i]; later siblings are drawn on
        // top. With eyesBelow, both accessories are drawn over the eyes.
        if (vizir.eyesBelow) // yeux sous la bouche : ex Isis
            order = new int[] { 0, 1, 2, 5, 6, 3, 4 };
        else if (vizir.eyesWithin) // bouche dans les yeux : ex Serket
            order = new int[] { 0, 1, 2, 3, 6, 4, 5 };
        else // bouche au dessus des yeux : regular
            order = new int[] { 0, 1, 2, 3, 4, 5, 6 };
        
        // l'ordre est le suivant : man, bouche open, bouche closed, accessory1, accessory2, eyes open, eyes closed
        Image[] images = new Image[] { m_man, m_mouthOpened, m_mouthClosed, m_accessory1, m_accessory2, m_eyesOpened, m_eyesClosed };

        for (int i = 0; i < images.Length; i++)
        {
            // Assumes these seven images are the first seven siblings under one parent, otherwise
            // the indices shift.
            images[i].transform.SetSiblingIndex(order[i]);
        }
    }

    private void OffsetEyes()
    {
        if (Vizir == null)
            return;

        if (Vizir.extraEyesYOffset != 0)
        {
            // The offset is converted to a fraction of head height. Example: 20 / 200 = 0.1 gives
            // anchors with top 0.9 and bottom 0.31.
            float offset = Vizir.extraEyesYOffset / m_man.rectTransform.rect.height;
            m_eyesOpened.rectTransform.anchorMax = new Vector2(1, 1 - offset);
            m_eyesOpened.rectTransform.anchorMin = new Vector2(0, .41f - offset);
            m_eyesClosed.rectTransform.anchorMax = new Vector2(1, 1 - offset);
            m_eyesClosed.rectTransform.anchorMin = new Vector2(0, .41f - offset);
        }
    }

    void UpdateVisibility()
    {
        vizirContainer.SetActive(Visible);

        if (Visible)
            otherParticle.Play();
        else
            otherParticle.Stop();
    }

    #endregion

    #region HELPERS - MOSTLY SMALL

    // Spherise le personnage
    public void ActivateBall(bool activate , bool small )
    {
        if (player_orb == null)
            return;

        player_orb.transform.gameObject.SetActive(activate);
        // Small is 15 and large is 40, relative to the instantiation scale.
        player_orb.transform.localScale = small ? 15 * Vector3.one : 40 * Vector3.one;
    }

    public void DestroyOrb()
    {
        if (player_orb != null)
            Destroy(player_orb.gameObject);
    }

    //Pour le effet d'aura
    public void ActivateAura(bool activate)
    {
        m_aura.gameObject.SetActive(activate);
        // Refreshes the side gauges for whoever is current now, not necessarily this player.
        MenuManager.UIPalaceController.playerGauges.UpdateActivePlayer(MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer);
        SetOutline(!activate);
    }

    // When entering and leaving battle
    public IEnumerator QuickEnlargeCR( bool playVoice = false)
    {
        // Enlarging stays true for the whole 0.5 s pulse so other code can wait for it.
        Enlarging = true;
        OpenMouth(true);

        if (playVoice)
        {
            if (Vizir.beast || Vizir.mummy)
            {
                if (GameManager.BinaryMode || GameManager.GameMode != GameManager.eGameMode.Adventure || MonoSingleton<GameManager>.instance.PalaceController.NumberOfTeams > 1 && !MonoSingleton<GameManager>.instance.PalaceController.AITeamIsDead())
                    SoundManager.PlayClip(new VoiceClip(Vizir.voice.shortClip));
            }
        }

        float starth = m_rectTransform.rect.height;
        float startw = m_rectTransform.rect.width;

        // Grows by half. Example: a height of 100 reaches 150.
        float targeth = starth + 0.5f * starth;
        float targetw = startw + 0.5f * startw;

        // 0.25 s to grow plus 0.25 s to shrink back.
        float timeToEnlarge = 0.25f;
        float elapsedTime = 0f;

        while (elapsedTime < timeToEnlarge)
        {
            m_rectTransform.sizeDelta = new Vector2(Mathf.Lerp(startw, targetw, (elapsedTime / timeToEnlarge)),
                                           Mathf.Lerp(starth, targeth, (elapsedTime / timeToEnlarge)));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // Snaps to the exact target because the loop stops at a fractional time.
        m_rectTransform.sizeDelta = new Vector2(targetw, targeth);

        float timeToNarrow = 0.25f;
        elapsedTime = 0f;

        while (elapsedTime < timeToNarrow)
        {
            m_rectTransform.sizeDelta = new Vector2(Mathf.Lerp(targetw, startw, (elapsedTime / timeToNarrow)),
                                           Mathf.Lerp(targeth, starth, (elapsedTime / timeToNarrow)));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        m_rectTransform.sizeDelta = new Vector2(startw, starth);
        OpenMouth(false);
        Enlarging = false;
        yield break;
    }

    // A utiliser quand c'est mort
    public void GreyedOut(bool grey)
    {
        if (grey)
            MenuManager.UIPalaceController.playerGauges.GreyOutPlayer(this);

        // Sets the bool only when it changes, to avoid needless animator updates.
        if (anim.GetBool("Grey") != grey)
            anim.SetBool("Grey", grey);
    }

    private IEnumerator Blink()
    {
        currentlyBlinking = true;
        if (anim != null)
            anim.SetTrigger("Blink");

        // Random pause of 0.5 to 2.5 s, so characters do not blink in sync.
        yield return new WaitForSeconds(Random.Range(.5f, 2.5f));

        if (!isPreview && GameManager.GameMode == GameManager.eGameMode.Adventure && MenuManager.UIPalaceController != null)
            MenuManager.UIPalaceController.BlinkIfCurrentTalkingIs(m_vizir);

        // Each Blink starts the next one. blinkCoroutine always holds the latest, so OnDisable
        // stops the chain.
        blinkCoroutine = StartCoroutine(Blink());
    }
    #endregion

    #region ANIMATIONS HELPERS
    // Lance le bon animator pour le beast
    private void LaunchAnimatorIfBeast(Vizir vizir)
    {
        if (!vizir.beast) return;

        // Beast indices 0 and 1 select the matching animator trigger; any other index triggers
        // nothing.
        if(vizir.index == 0) // Snake
        {
            m_enemySkin.gameObject.GetComponent<Animator>().SetTrigger("Snake");
        }
        else if (vizir.index == 1) // Scorpion
        {
            m_enemySkin.gameObject.GetComponent<Animator>().SetTrigger("Scorpion");
        }
    }

    //Move the eyes depending on the enemy type
    private void MoveEyesIfEnemy(Vizir vizir)
    {
        if (vizir.mummy) //Algeblin's eyes position
        {
            m_eyesOpened.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(-0.17f, 0.07f);
            m_eyesOpened.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1.16f, 0.75f);

            m_eyesClosed.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(-0.17f, 0.07f);
            m_eyesClosed.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1.16f, 0.75f);
        }
        else if (vizir.shadow || vizir.playableShadow) //shadow's eyes position
        {
            m_eyesOpened.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0.0613f);
            m_eyesOpened.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);

            m_eyesClosed.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0.0613f);
            m_eyesClosed.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);

            //Make the dead eyes looking at the higher point
            m_accessory2.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
        }
        else //croco and hopalong eyes position
        {
            m_eyesOpened.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0.392435f);
            m_eyesOpened.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);

            m_eyesClosed.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0.392435f);
            m_eyesClosed.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);

            //Make the dead eyes looking at the middle
            m_accessory2.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
        }
        
    }

    public void OpenMouth(bool open)
    {
        Animator.SetBool("OpenMouth", open);
    }

    // Appelé quand le player se déplace (set le trigger de ses particules)
    public void Move(SquareController sq, bool on)
    {
        // EmissionModule is a struct, but its setters write straight to the particle system.
        ParticleSystem.EmissionModule movingPs = m_movingPs.emission;
        movingPs.enabled = on;
        m_isMoving = on;
        currentOccupiedSquare = sq;
    }

    public void End(bool win)
    {
        // Runs once; Resurrect clears the flag so it can fire again.
        if (!m_alreadyEnded)
        {
            if(!win)
                SoundManager.PlayClip(SoundManager.Match_death);
            otherParticle.Stop();
            Animator.SetTrigger(win ? "Win" : "Die");
            ActivateBall(false, true);
            m_alreadyEnded = true;
        }
    }

    #endregion

    #region ROUAM ANIMATIONS

    // Idem que les autres en dessus mais appeler dans le rouam
    public void TakePortal(bool into)
    {
        Animator.SetTrigger (into ? "PortalIn" : "PortalOut");
        InPortal = into;
        // Shows the small orb only when leaving the portal.
        ActivateBall ( !into, true );

        //Si Out ajouter le move
        if (!into)
        {
            MonoSingleton<GameManager>.instance.PalaceController.ReinitMoveImage();
            otherParticle.Play();
        }
        else
        {
            otherParticle.Stop();
        }
    }

    public void Resurrect()
    {
        Animator.SetTrigger("Resurrect");
        ActivateBall( true, true);

        MonoSingleton<GameManager>.instance.PalaceController.ReinitMoveImage();

        // Re-arms End and marks the palace as in play again after a death.
        m_alreadyEnded = false;
        GameManager.IsPlayingPalace = true;

        otherParticle.Play();
    }

    public void AppearIn()
    {
        Visible = true;
        // Shadows appear silently.
        if(Vizir != null && !Vizir.shadow)
            SoundManager.PlayClip(SoundManager.Adventure_stair);
        Animator.SetTrigger ("AppearIn");
    }
    #endregion


}
