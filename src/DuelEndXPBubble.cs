/*
 * Exposes two parameterless callbacks whose bodies are empty, so calling them does nothing.
 */
using UnityEngine;

public class DuelEndXPBubble : MonoBehaviour
{
    public void OnBirth()
    {
        
    }

    public void OnDeath()
    {
        
    }
}
