/*
 * Fills one medal row in Start from the Medal assigned to it beforehand. It sets the mode label
 * and icon, a type-specific tint on every image in imagesToColor, the type's sprite and label, the
 * tournament number, and a localized month-and-year period. medal must be set before Start runs,
 * as every step reads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Medals_Prefab : MonoBehaviour
{
    public Medal medal; //used for remember some values of the request from player if he want's to see them.
    public Text tmedal_num, tmedal_type, tmedal_mode, tmedal_rank, tmedal_period;

    public Image m_medalImage;

    public Image m_modeImage;

    public List<Image> imagesToColor;

    void Start ()
    {
        string medalNumberString = null;
        string medalModeString = null;

        if (medal.simpleMode == true) {
            medalModeString = "MEDAL_HIERARCHY_MODE_SIMPLE";
        } else {
            medalModeString = "MEDAL_HIERARCHY_MODE_BINARY";

        }

        // The tint stays white only for an unrecognised type, which is also logged. Each listed
        // tint uses alpha 175/255, about 0.69.
        Color medalColor = Color.white;
        switch (medal.GetMedal_Type ()) {
        case Medal.Medal_Type.Plomb:
            medalColor = new Color(101/255f, 93/255f, 93/255f,175/255f);
            medalNumberString = "MEDALS_TYPE_LEAD";
            break;
        case Medal.Medal_Type.Bronze:
            medalColor = new Color(197/255f, 95/255f, 48/255f,175/255f);
            medalNumberString = "MEDALS_TYPE_BRONZE";
            break;
        case Medal.Medal_Type.Argent:
            medalColor = new Color(203/255f, 203/255f, 203/255f,175/255f);
            medalNumberString = "MEDALS_TYPE_SILVER";
            break;
        case Medal.Medal_Type.Or:
            medalColor = new Color(236/255f, 165/255f, 10/255f,175/255f);
            medalNumberString = "MEDALS_TYPE_GOLD";
            break;
        case Medal.Medal_Type.Platine:
            medalColor = new Color(75/255f, 171/255f, 201/255f,175/255f);
            medalNumberString = "MEDALS_TYPE_PLATINE";
            break;
        default:
            Debug.LogError ("The type of medal is not good ! Please choose : Plomb/Bronze/Silver/Gold/Platinum. Actual type : " + medal.GetMedal_Type());
            break;
        }

        m_medalImage.sprite = SpriteManager.GetSprite (medal.GetMedal_Type());

        if (medal.simpleMode == true) {
            // Simple mode sets the mode image height to 106 and keeps its width, while binary mode
            // keeps the prefab's size.
            m_modeImage.rectTransform.sizeDelta = new Vector2 (m_modeImage.rectTransform.sizeDelta.x, 106);
        }
        m_modeImage.sprite = medal.simpleMode == true ? SpriteManager.instance.m_simpleMode : SpriteManager.instance.m_binaryMode;

        // Rend les images de la couleur de la médaille
        foreach (var image in imagesToColor) {
            image.color = medalColor;
        }

        tmedal_num.text = medal.nbTournament.ToString ();
        // Type and mode labels are set by key, and LocalizedText resolves them to translated text.
        tmedal_type.GetComponent<LocalizedText> ().UpdateKey (medalNumberString);
        tmedal_mode.GetComponent<LocalizedText> ().UpdateKey (medalModeString);

        // One specific beginning date is replaced by another, keeping its time of day, before the
        // period label is built.
        DateTime date = medal.beginningDate;
        if(date.Day == 26 && date.Month == 8 && date.Year == 2018)
        {
            // date fuck up, so let's set the date manually
            date = new DateTime(2018, 11, 4, date.Hour, date.Minute, date.Second);
        }
        // The period label uses a month key such as MONTH_11_SHORT for month 11, together with the
        // year.
        tmedal_period.GetComponent<LocalizedText>().UpdateText(LocalizationManager.GetLocalizedText("MONTH_" + date.Month + "_SHORT"), date.Year);
    }



}
