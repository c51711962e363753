/*
 * Pops an attack or cannot-attack icon in by scaling it from zero, then after maxLifeTime or an
 * explicit Close scales it back to zero and destroys this component. Close waits for the scale-in
 * started by SetAttackMode to finish, so SetAttackMode has to run before a close can complete.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays the attack image before self destroying
/// </summary>
public class UI_AttackImageOnClick : MonoBehaviour
{
	#region Member Variables    
	public float maxLifeTime;

	public Animator animator;
	public Image m_attackImage;

	public Image m_canNotAttackImage;

	/// <summary>
	/// Handle for the scale-in that the closing coroutine polls.
	/// </summary>
	private SuperCoroutine scaling;

	private float currentLifeTime = 0;
	#endregion

	#region Unity Methods   
	private void Awake()
	{
		transform.localScale = Vector3.zero;

		//set size on higher res canvas, so both icon are aligned
		((RectTransform)transform).sizeDelta = Vector2.one * 400;
	}

	private void Update()
	{
		currentLifeTime += Time.deltaTime;

		// The flag stops Update from calling Close every frame once closing has begun.
		if (currentLifeTime > maxLifeTime && !m_isClosing)
		{
			Close();
		}
	}
	#endregion

	public void SetAttackMode(bool attackMode)
	{
		animator.SetTrigger(attackMode ? "On" : "Off");

		if (!attackMode)
		{
			animator.transform.localScale = Vector3.one;

			// In cannot-attack mode, the animator's object is fixed at unit scale and the Animator
			// is removed, so the icon stays still.
			Destroy(animator);
		}

		m_attackImage.gameObject.SetActive(attackMode);
		m_canNotAttackImage.gameObject.SetActive(!attackMode);

		scaling = UI_Utils.ScaleObject(transform, Vector3.zero, Vector3.one, 0.2f, null);
	}


	private bool m_isClosing = false;
	public void Close()
	{
		if (!m_isClosing)
		{
			m_isClosing = true;

			StartCoroutine(WaitForEndScalingToScaleBackCR());
		}
	}

	private System.Collections.IEnumerator WaitForEndScalingToScaleBackCR()
	{
		// Scales back only after the scale-in ends, so the two scalings never overlap.
		while (!scaling.IsFinished())
		{
			yield return null;
		}

		UI_Utils.ScaleObject(this.transform, Vector3.one, Vector3.zero, 0.2f, () =>
		{
			Destroy(this);
		});
	}
}
