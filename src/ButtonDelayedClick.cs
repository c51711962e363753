/*
 * Moves a Button's inspector-set click listeners into a separate event, and on each click passes
 * that event's Invoke to Events.OnFirstLoad.Do.
 */
using UnityEngine;
using UnityEngine.UI;
using Mellarel.Global;

[RequireComponent(typeof(Button))]
public class ButtonDelayedClick : MonoBehaviour
{

    Button.ButtonClickedEvent onFirstLoad;
    bool allSet;

    Button Button { get; set; }

    void Awake()
    {
        Button = GetComponent<Button>();
    }

    void OnEnable()
    {
        // allSet limits the swap to the first enable; a second swap would capture the wrapper
        // event and lose the original listeners.
        if (!allSet)
        {
            onFirstLoad = Button.onClick;
            Button.onClick = new Button.ButtonClickedEvent();
            Button.onClick.AddListener(OnClick);
            allSet = true;
        }
    }

    void OnClick()
    {
        Events.OnFirstLoad.Do(onFirstLoad.Invoke);
    }
}
