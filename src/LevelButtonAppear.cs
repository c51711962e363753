/*
 * Plays an unlock effect each time the component is enabled. StartEffect hides the active image,
 * gives it its own copy of mat, resets animatedDissolve and starts buttonActivateAnimator with a
 * sound. While enabled, Update copies animatedDissolve into _Strength every frame. OnAnimationEnd
 * then turns this component off, drops the copy, hands over to playButtonPanelAnimator and shows
 * the active object instead of the inactive one.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButtonAppear : MonoBehaviour
{
    public Animator buttonActivateAnimator, playButtonPanelAnimator;

    public Image buttonActiveImage, levelIcon;

    public ButtonSFX buttonSFX;

    public GameObject buttonActive;
    public GameObject buttonInactive;

    [Range(0, 1)] public float animatedDissolve;

    public Material mat;

    private void OnEnable()
    {
        StartEffect();
    }

    private void StartEffect()
    {
        buttonActiveImage.enabled = false;

        playButtonPanelAnimator.enabled = false;

        buttonActiveImage.material = Instantiate(mat);

        animatedDissolve = 0;

        SetMaterialProperties();

        // Clear color keeps the image invisible even once enabled, until something else changes
        // it.
        buttonActiveImage.color = Color.clear;

        buttonActivateAnimator.enabled = true;

        SoundManager.PlayClip(SoundManager.Menu_questUnlocked, 0f);
    }

    private void Update()
    {
        SetMaterialProperties();
    }

    void SetMaterialProperties()
    {
        buttonActiveImage.material.SetFloat("_Strength", animatedDissolve);
    }


    private void InstantiateDust()
    {
        buttonSFX.PlayFX();
    }

    public void OnAnimationEnd()
    {
        // Disabling first stops Update from writing _Strength after the copy is dropped.
        enabled = false;

        buttonActiveImage.material = null;

        playButtonPanelAnimator.enabled = true;
        buttonActivateAnimator.enabled = false;

        buttonActive.SetActive(true);
        buttonInactive.SetActive(false);
    }

    public void SwapSprite() //called from animator directly
    {
        var button = gameObject.GetComponent<UI_AdventureButton>();

        levelIcon.sprite = button.m_levelIcon;
    }
}
