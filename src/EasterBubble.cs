/*
 * Drives one decorative bubble. Start picks a random speed, heading, turn rate and size, and
 * places the bubble at a random offset inside offset. Update then drifts it along a heading that
 * keeps turning. OnBirth schedules an automatic pop after a random lifetime, and a pop, whether
 * from the timer or a click, fires the animator's Pop trigger and a sound once. OnDeath destroys
 * the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EasterBubble : MonoBehaviour, IPointerClickHandler
{
    public Vector2 lifeTime;
    public Vector2 sizeBounds;
    public Vector2 speedBounds;
    public Vector2 rotationSpeedBounds;
    public Vector2 offset;

    private float rotationSpeed;
    private Vector2 movementVector;
    private float angle;
    private bool popped;

    void Start()
    {
        // The velocity is a random length from speedBounds pointed at a random angle between 0 and
        // 2π.
        movementVector = Utils.RotateVector2((Vector2.right * UnityEngine.Random.Range(speedBounds.x, speedBounds.y)), UnityEngine.Random.Range(0, Mathf.PI * 2));
        // Random.Range(0, 2) with int arguments returns 0 or 1, so the turn direction is a coin
        // flip.
        rotationSpeed = UnityEngine.Random.Range(rotationSpeedBounds.x, rotationSpeedBounds.y) * (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1);
        float size = UnityEngine.Random.Range(sizeBounds.x, sizeBounds.y);
        GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
        transform.localPosition = new Vector2(UnityEngine.Random.Range(-offset.x, offset.x), UnityEngine.Random.Range(-offset.y, offset.y));
    }

    public void OnBirth()
    {
        Invoke("Pop", UnityEngine.Random.Range(lifeTime.x, lifeTime.y));
        enabled = true;
    }

    private void Pop()
    {
        // This guard stops a click and the timer from both popping the same bubble.
        if (popped) return;
        popped = true;
        this.GetComponent<Animator>().SetTrigger("Pop"); // send event to animator
        SoundManager.PlayClip(SoundManager.Easter_bubble);
    }

    public void OnDeath()
    {
        Destroy(gameObject);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Pop();
    }

    public void Colorize(Color col)
    {
        var images = GetComponentsInChildren<Image>(true);
        for (int i = 0; i < images.Length; i++)
        {
            // Only the colour changes here, and each image keeps its own alpha.
            images[i].color = new Color(col.r, col.g, col.b, images[i].color.a);
        }
    }

    private void Update()
    {
        Vector2 temp = transform.localPosition;
        // movementVector is added once per frame, and only the turning below is scaled by
        // Time.deltaTime.
        temp += movementVector;
        transform.localPosition = temp;
        movementVector = Utils.RotateVector2(movementVector, rotationSpeed * Time.deltaTime);
    }
}
