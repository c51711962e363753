/*
 * Animates an orb UI element by spinning two layers every frame. The orb can switch to a canonball
 * look, which also changes which explosion sound is returned. Awake caches the RectTransform and
 * the first child particle system that the other methods use.
 */
using UnityEngine;

public class OrbsIdentifier : MonoBehaviour
{
  public GameObject layer001;
  public GameObject layer002;
  [HideInInspector] public RectTransform rectTransform;
  [HideInInspector] public ParticleSystem particles;
  public GameObject explosionFx;
  public GameObject arrow;
  public GameObject canonball;
  public int adventureIndex;
  [SerializeField] private AudioClip explosionAudio;
  [SerializeField] private AudioClip canonballExplosionAudio;

  public float speedLayer001 = 1;
  public float speedLayer002 = 1;

  public AudioClip ExplosionAudio => canonball.activeSelf ? canonballExplosionAudio : explosionAudio;

  private void Awake()
  {
    rectTransform = GetComponent<RectTransform>();
    particles = GetComponentInChildren<ParticleSystem>();
  }

  // Update is called once per frame
  private void Update()
  {
    // Rotation is applied per frame and not scaled by time, so speed depends on frame rate; e.g.
    // speed 1 at 60 fps gives 60 degrees per second.
    layer001.transform.Rotate(0f, 0f, speedLayer001);
    layer002.transform.Rotate(0f, 0f, speedLayer002);
  }

  public void SetParticlesVisible(bool b)
  {
    particles.gameObject.SetActive(b);

    // Fix the following bug :
    // The particle system keep doing a few loops when set invisible.
    if (!b)
      particles.Clear();
  }

  public void MakeCanonball(bool canon)
  {
    foreach (Transform glowGameObject in this.transform)
    {
      // Hides every direct child except the canonball when canon is true, and shows them when it
      // is false.
      if (glowGameObject != canonball.transform)
        glowGameObject.gameObject.SetActive(!canon);
    }

    canonball.SetActive(canon);
  }
}
