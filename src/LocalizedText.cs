/*
 * Fills a sibling legacy Text or TextMeshPro component with the string LocalizationManager returns
 * for m_key, formatted with arguments kept in m_forcedArgs so a language change redraws with the
 * same values. Awake caches whichever component exists, Start registers with LocalizationManager
 * once localization is ready and then draws, and OnDestroy unregisters. A static section counts
 * key usage: Initialize loads counts from a file in persistentDataPath, AddUsedKey raises them,
 * and Terminate rewrites the file with used and unused keys.
 */
using Mellarel.Global;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LocalizedText: MonoBehaviour {

	public string			m_key;

	private string[]		m_forcedArgs;

    private Text			m_text;
    private TMP_Text		m_textPro;

    public bool m_noNeedToWaitForSaveManager = false;

	#region Erreurs gérée

	public Text				Text { get { return m_text; } }
    /// <summary>
    /// Returns whichever component Awake cached, or null when neither was found.
    /// </summary>
    public MaskableGraphic  Graphic { get { return m_text != null ? (MaskableGraphic)m_text : m_textPro != null ? (MaskableGraphic)m_textPro : null; } }
    #endregion

    private void Awake() {
        // Legacy Text wins: with both components present only m_text is cached, and the
        // TextMeshPro one is ignored.
        if(GetComponent<Text>()) {
            m_text = GetComponent<Text>();
        } else if(GetComponent<TMP_Text>()) {
            m_textPro = GetComponent<TMP_Text>();
        } else {
            Debug.LogError("Neither text or TMPro is attached on component");
        }
    }

	private void Start() {
	    // Registration waits for the localization-ready event; the first draw also waits for the
	    // first-load event unless m_noNeedToWaitForSaveManager is set.
	    Events.OnLocalizationReady.Do(() => {
            MonoSingleton<LocalizationManager>.instance.Register(this);

            if(!m_noNeedToWaitForSaveManager) {
                Mellarel.Global.Events.OnFirstLoad.Do(() => {
                    UpdateText(m_forcedArgs);
                });
            } else {
                UpdateText(m_forcedArgs);
            }
        });
    }

	private void OnDestroy() {
		if (LocalizationManager.instanceExists) {
			MonoSingleton<LocalizationManager>.instance.Unregister (this);
		}
	}

	/// <summary>
	/// Returns false for keys in notToLog, so their missing translations raise no warning.
	/// </summary>
	public static bool NeedsToBeLoged(string key) {

		return !notToLog.Contains (key);
	}

    private string GetText() {
        if(m_text != null) {
            return m_text.text;
        } else if(m_textPro != null) {
            return m_textPro.text;
        } else {
            return null;
        }
    }

	/// <summary>
	/// Redraws with the stored arguments, so the last values given to UpdateText survive a language
	/// switch.
	/// </summary>
	public void				UpdateLanguage() {
		UpdateText (m_forcedArgs);
	}

	/// <summary>
	/// The null goes to the string[] overload, which also clears the stored arguments.
	/// </summary>
	public void				UpdateText() {
		UpdateText (null);
	}

	/// <summary>
	/// Non-string values such as an int land here and become strings, so 4 is passed on as "4".
	/// </summary>
	public void				UpdateText(params object[] forcedArgs) {
		UpdateText (ConvertObjectArrayToStringArray (forcedArgs));
	}

	public void				UpdateText(params string[] forcedArgs) {
		// Stored before drawing so UpdateLanguage can reuse them later.
		m_forcedArgs = forcedArgs;

		if (m_text != null) {
			m_text.text = LocalizationManager.GetLocalizedText (m_key, true, false, m_forcedArgs);

			// Warns only when the result equals the missing-text marker while the text can show:
			// object active in the hierarchy, this component enabled and the Text enabled.
			if (m_text.text == LocalizationManager.MissingTextString && gameObject.activeInHierarchy && enabled && m_text.enabled) {

				if (LocalizedText.NeedsToBeLoged(m_key)) {
					Debug.LogWarning("Key not found on GO " + name);
				}
			}

        } else if(m_textPro != null) {
            m_textPro.SetText(LocalizationManager.GetLocalizedText(m_key, true, false, m_forcedArgs));

            if(m_textPro.text == LocalizationManager.MissingTextString && gameObject.activeInHierarchy && enabled && m_textPro.enabled ) {
                if(LocalizedText.NeedsToBeLoged(m_key)) {
                    Debug.LogWarning("Key not found on GO " + name);
                }
            }
        } else if(GetComponent<Text>() || GetComponent<TMP_Text>()) {
            Awake();
            UpdateText(forcedArgs);
        } else {
            Debug.LogError("Neither text or TMPro is attached on component");
        }
	}

	public void 			UpdateKey(string newKey) {
		UpdateKey (newKey, null);
	}

	public void 			UpdateKey(string newKey, params object[] forcedArgs) {
		UpdateKey(newKey, ConvertObjectArrayToStringArray(forcedArgs));
	}

	public void 			UpdateKey(string newKey, params string[] forcedArgs) {
		// A null key leaves the current key, arguments and text untouched.
		if (newKey == null)
			return;

		m_key = newKey;

		UpdateText (forcedArgs);
	}

	/// <summary>
	/// Calls ToString on each element, so neither the array nor any of its elements may be null.
	/// </summary>
	private string[]		ConvertObjectArrayToStringArray(object[] forcedArgs) {

		string[] keys = new string[forcedArgs.Length];
		for (int i = 0; i < forcedArgs.Length; i++) {
			keys [i] = forcedArgs [i].ToString ();
		}

		return keys;
	}

    #region UsedKeyWriter
    /// <summary>
    /// Keys whose missing translation produces no warning.
    /// </summary>
    private static List<string> notToLog = new List<string>() { "TYPE_PALACE_CREATED_CERTIF", "TYPE_PALACE_CREATED_FAVORITE", "TYPE_PALACE_CREATED_PLAYED",
       "SECOND_SINGULAR", "SECOND_PLURAL", "MINUTE_SINGULAR", "MINUTE_PLURAL", "HOUR_SINGULAR", "HOUR_PLURAL", "DAY_SINGULAR", "DAY_PLURAL", "MONTH_SINGULAR", "MONTH_PLURAL", "YEAR_SINGULAR", "YEAR_PLURAL" }; 
    /// <summary>
    /// One usage record: a key and how many times it was counted.
    /// </summary>
    private class LocInfo { public string key; public int timeUsed;
        public LocInfo(string key, int timeUsed) { this.key = key; this.timeUsed = timeUsed; } }
    private static List<LocInfo> locInfoList = new List<LocInfo>();
    private static string path { get { return Application.persistentDataPath + "/usedLocKeys_DONOTDELETEPLEASE.txt"; } }
    private static List<string> startExceptions = new List<string>() { "DIALOG_LVL" }; // Use this to exclude exceptions from keys writer in loc file

    /// <summary>
    /// Creates an empty file on the first run; otherwise appends the saved counts to locInfoList,
    /// which AddUsedKey keeps increasing.
    /// </summary>
    public static void Initialize() {
        if (!File.Exists(path))
            File.CreateText(path).Dispose();
        else
            Read();
    }

    public static void Terminate(List<string> allKeys) {
        Write(allKeys);
    }

    /// <summary>
    /// Only lines with a colon are read, so header lines and the colon-free unused-key lines from
    /// Write are skipped; "KEY_A:12" becomes a record with count 12, and a non-numeric count makes
    /// int.Parse throw.
    /// </summary>
    private static void Read() {
        string text = File.ReadAllText(path);
        string[] keys = text.Split('\n');

        foreach(string line in keys) {
            if (!line.Contains(":")) continue;
            string[] infos = line.Split(':');
            locInfoList.Add(new LocInfo(infos[0], int.Parse(infos[1])));
        }
    }

    /// <summary>
    /// Rebuilds the whole file: used keys with counts, then each key of allKeys never recorded;
    /// keys starting with a startExceptions prefix are left out of both, and a failed write only
    /// logs a warning.
    /// </summary>
    private static void Write(List<string> allKeys) {
        string txt = "-----CLÉS UTILISÉES-----";

        foreach (LocInfo locInfo in locInfoList) {
            if (startExceptions.Exists(x => locInfo.key.StartsWith(x))) continue;
            txt += "\n" + locInfo.key + ":" + locInfo.timeUsed;
        }

        txt += "\n\n\n\n\n-----CLÉS NON-UTILISÉES-----";

        foreach(string key in allKeys) {
            if (locInfoList.Exists(x => x.key == key)) continue;
            if (startExceptions.Exists(x => key.StartsWith(x))) continue;
            txt += "\n" + key;
        }

        try { File.WriteAllText(path, txt); }
        catch { Debug.LogWarning("Can not write data, About localisations"); }
    }

    /// <param name="key">KEY to add</param>
    public static void AddUsedKey(string key) {
        // Prefix match, so "DIALOG_LVL_3" is skipped; a new key starts at 1 and a known one is
        // incremented.
        if (startExceptions.Exists(x => key.StartsWith(x))) return;
        LocInfo loc = locInfoList.Find(x => x.key == key);
        if (loc != null) loc.timeUsed ++;
        else locInfoList.Add(new LocInfo(key, 1));
    }
    #endregion
}
