/*
 * Types text into a UI Text one character at a time, using coroutines hosted on
 * GameManager.instance and static state shared by all callers. LocalizedWriteToBubble resolves a
 * localization key, waits an optional delay and hands the text to WriteToBubble. Once
 * IsWritingText turns false, it runs the stored callback. While typing, the part not yet shown
 * stays in the bubble as transparent text, so line wrapping does not shift as characters appear.
 * StopWriting cancels the coroutines; SkipEffect also puts the full text in place at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class TextBubbleDisplay
{
    public static int CharsPerFrame
    {
        get { return charsPerFrame; }
        set { charsPerFrame = value; }
    }

    private static int charCounter = 0;
    private static bool slowText = false;

    public static bool SlowText
    {
        get { return slowText; }
        set { slowText = value; }
    }

    private static bool isWritingText = false;

    public static bool IsWritingText
    {
        get { return isWritingText; }
    }

    private static Coroutine displayCoroutine = null;
    private static Coroutine waitingCoroutine = null;

    private static string clearTagOpen = "<color=#00000000>";
    private static string clearTagClose = "</color>";

    private static int charsPerFrame = 3;

    private static Text currentComponent;

    private static string fullText;
    private static GameObject nextBubbleArrow;

    public static Action callback;


    public static void LocalizedWriteToBubble(string key, Text textComponent, Color? col = null, float delay = 0.8f, Action callback = null, bool alsoUpdateKey = true)
    {
        if (textComponent.GetComponent<LocalizedText>() == null)
        {
            Debug.LogError("This component doesn't have a LocalizedText attached!");
            return;
        }

        // Only the latest waiting coroutine is kept, so StopWriting can cancel only that one.
        waitingCoroutine = GameManager.instance.StartCoroutine(LocalizedWriteToBubbleCR(key, textComponent, col, delay, callback, alsoUpdateKey));
    }

    private static IEnumerator LocalizedWriteToBubbleCR(string key, Text textComponent, Color? col, float delay, Action cb, bool alsoUpdateKey)
    {
        if (alsoUpdateKey)
        {
            textComponent.GetComponent<LocalizedText>().UpdateKey(key);
        }

        textComponent.text = string.Empty;

        string text = LocalizationManager.GetLocalizedText(key);

        // The callback lives in a static field, so each call replaces the callback of any earlier
        // call still waiting.
        callback = cb;

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (col != null) textComponent.color = col.Value;
        WriteToBubble(textComponent, text);

        // WriteToBubbleCR already set IsWritingText when it was started, so polling can begin
        // after one frame.
        yield return null;

        if (callback != null)
        {
            while (IsWritingText) yield return null;
        
            // Checked again because the public static field may be cleared while the text is
            // typing.
            if (callback != null)
            {
                callback();
            }
        }

        waitingCoroutine = null;
    }

    public static void WriteToBubble(Text bubble, string text, GameObject nextBubbleArrow = null, bool playWritingSound = false)
    {
        if (nextBubbleArrow != null) nextBubbleArrow.SetActive(false);
        displayCoroutine = GameManager.instance.StartCoroutine(WriteToBubbleCR(bubble, text, nextBubbleArrow, playWritingSound));
    }

    private static IEnumerator WriteToBubbleCR(Text bubble, string text, GameObject nextBubbleArrow, bool playWritingSound)
    {
        isWritingText = true;

        text = text.Trim() + " ";

        bubble.text = string.Empty;

        // fullText keeps the orphan handling from Utils.PreventOrphans for SkipEffect. The typed
        // text has the markers removed instead.
        fullText = Utils.PreventOrphans(text, true);
        text = Utils.RemoveOrphanMarkers(text);

        currentComponent = bubble;
        TextBubbleDisplay.nextBubbleArrow = nextBubbleArrow;

        charCounter = 0;

        string shownText = string.Empty;
        string hiddenText = text;

        bool openBTag = false;
        bool openITag = false;
        bool openColorTag = false;
        string tagColorCode = string.Empty;

        // Each pass strips one leading tag, or adds one visible character with its open tags rewrapped,
        // and shows the rest transparent so line wrapping stays fixed while typing.
        while (hiddenText.Length > 0)
        {
            if (hiddenText.StartsWith("<b>"))
            {
                openBTag = true;
                hiddenText = hiddenText.Substring(3);
                continue;
            }

            if (hiddenText.StartsWith("</b>"))
            {
                openBTag = false;
                hiddenText = hiddenText.Substring(4);
                continue;
            }

            if (hiddenText.StartsWith("<i>"))
            {
                openITag = true;
                hiddenText = hiddenText.Substring(3);
                continue;
            }

            if (hiddenText.StartsWith("</i>"))
            {
                openITag = false;
                hiddenText = hiddenText.Substring(4);
                continue;
            }

            if (hiddenText.StartsWith("<color="))
            {
                openColorTag = true;
                tagColorCode = string.Empty;
                hiddenText = hiddenText.Substring(7);
                // Copies everything between "<color=" and the next '>' as the colour code, for
                // example "#FF0000" from "<color=#FF0000>", then drops the '>'.
                while (hiddenText[0] != '>')
                {
                    tagColorCode += hiddenText[0];
                    hiddenText = hiddenText.Substring(1);
                }
                hiddenText = hiddenText.Substring(1);
                continue;
            }

            if (hiddenText.StartsWith("</color>"))
            {
                openColorTag = false;
                hiddenText = hiddenText.Substring(8);
                continue;
            }

            string nextChar = hiddenText[0].ToString();

            // A period followed by !, ?, : or ; is typed as a transparent period, so it takes its
            // place but is not seen.
            if (hiddenText.StartsWith(".!") || hiddenText.StartsWith(".?") || hiddenText.StartsWith(".:") || hiddenText.StartsWith(".;")) nextChar = "<color=#00000000>.</color>";

            if (openBTag) nextChar = "<b>" + nextChar + "</b>";
            if (openITag) nextChar = "<i>" + nextChar + "</i>";
            // Example for "<b>Hi</b>": the first pass strips <b>. The next pass gives shownText
            // "<b>H</b>", and the bubble shows that plus "i " inside the transparent colour tag,
            // with tags removed from the hidden part.
            if (openColorTag) nextChar = "<color=" + tagColorCode + ">" + nextChar + "</color>";

            shownText += nextChar;
            hiddenText = hiddenText.Substring(1);

            if (bubble != null) bubble.text = shownText + clearTagOpen + Utils.RemoveTags(hiddenText) + clearTagClose;

            if (!slowText)
            {
                // Trace with charsPerFrame 3: characters 1 to 3 raise the counter to 3, and
                // character 4 is shown and then triggers the wait. From then on, 3 characters
                // appear per frame.
                if (charCounter >= charsPerFrame)
                {
                    charCounter = 0;
                    yield return new WaitForEndOfFrame();
                }

                charCounter++;
            }
            else
            {
                // SlowText instead waits 0.12 seconds after every character.
                yield return new WaitForSeconds(0.12f);
            }
              
        }

        if (nextBubbleArrow != null) nextBubbleArrow.SetActive(true);

        isWritingText = false;
        // SlowText is cleared when a text finishes, so it has to be set again for each slow
        // message.
        slowText = false;

        if (playWritingSound)
        {
            SoundManager.StopSound(TypeAudioSource.SFX); // Stop the Writing sound when the dialog text is finished. 
        }

    }

    public static void StopWriting()
    {
        // displayCoroutine is only stopped while IsWritingText is true. Stopping the waiting
        // coroutine also means a callback from LocalizedWriteToBubble never runs.
        if (isWritingText) GameManager.instance.StopCoroutine(displayCoroutine);
        if (waitingCoroutine != null) GameManager.instance.StopCoroutine(waitingCoroutine);
        isWritingText = false;
        if (nextBubbleArrow != null) nextBubbleArrow.SetActive(false);
    }

    public static void SkipEffect()
    {
        StopWriting();
        if (fullText != null && currentComponent != null)
        {
            // Shows the text kept by the last WriteToBubbleCR, with tags and orphan handling, in
            // the component it was writing to.
            currentComponent.text = fullText;
        }

        if (nextBubbleArrow != null) nextBubbleArrow.SetActive(true);
    }
}
