/*
 * Shows the splash screen, then StartLoading loads the main scene asynchronously while filling a
 * progress bar, keeping the loader alive across the scene change. Once GameManager exists, Update
 * hands it a camera-sized RenderTexture and blocks main UI raycasts. The remaining public methods
 * play door sounds, toggle isLoading and the raycast blocker, show a pending notification panel,
 * and destroy the loader.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainLoader : MonoBehaviour
{
	public static MainLoader instance;

	public AudioClip duringSplashScreen;

	public AudioClip doorUpAudio;

	public AudioClip doorEnterAudio;

	private AudioSource audioSource;

	public Image fillImage;

	private AsyncOperation loadOp;

	public Camera camera;

	private RenderTexture buffer;

	public static bool isLoading = false;

	private void Awake()
	{
		audioSource = GetComponent<AudioSource>();
	}

	private IEnumerator Start()
	{
		SplashScreen.Begin();
		audioSource.PlayOneShot(duringSplashScreen);
		while (!SplashScreen.isFinished)
		{
			SplashScreen.Draw();
			yield return null;
		}
	}

	public void StartLoading()
	{
		StartCoroutine(Load());
	}

	private IEnumerator Load()
	{
		Object.DontDestroyOnLoad(this);
		instance = this;
		buffer = new RenderTexture(camera.pixelWidth, camera.pixelHeight, 0, RenderTextureFormat.ARGB32);
		loadOp = SceneManager.LoadSceneAsync(Utils.GetSceneNumber(Utils.eScene.Main));
		while (!loadOp.isDone)
		{
			// AsyncOperation.progress holds at 0.9 until scene activation, so dividing by 0.9 maps
			// it to 0–1; for example, progress 0.45 fills half the bar.
			fillImage.fillAmount = loadOp.progress / 0.9f;
			yield return null;
		}
		GetComponent<Canvas>().worldCamera = Camera.main;
	}

	public static void OnFinishedLoading()
	{
		instance.GetComponent<Animator>().SetTrigger("done");
		// instance is set only by Load, so a second call, or a call before loading, hits a null
		// reference.
		instance = null;
	}

	public void SelfDestruct()
	{
		Object.Destroy(base.gameObject);
	}

	public void IsLoading()
	{
		isLoading = true;
	}

	private void Update()
	{
		// The buffer is assigned only while BufferTexture is null, so this branch runs once after
		// GameManager appears.
		if (!MonoSingleton<GameManager>.instanceExists)
		{
			Mellarel.Global.Events.Update();
		}
		else if (GameManager.BufferTexture == null)
		{
			GameManager.BufferTexture = buffer;
			MenuManager.UIMainController.m_BlockRaycastImage.SetActive(true);
		}
	}

	public void Up()
	{
		MenuManager.UIMainController.m_BlockRaycastImage.SetActive(true);
		audioSource.PlayOneShot(doorUpAudio);
	}

	public void Enter()
	{
		audioSource.PlayOneShot(doorEnterAudio);
	}

	public void CheckNotificationManager()
	{
		isLoading = false;
		if (!(MenuManager.UIMainController == null))
		{
			MenuManager.UIMainController.m_BlockRaycastImage.SetActive(false);
			// The flag is cleared before the panel opens so the notification panel appears only
			// once per request.
			if (MonoSingleton<NotificationManager>.instance.ShowNotificationPanelAfterLoading)
			{
				MonoSingleton<NotificationManager>.instance.ShowNotificationPanelAfterLoading = false;
				TutorialBubbles.Instance.DiscardBubble();
				MonoSingleton<NotificationManager>.instance.ShowNotificationPanel();
			}
		}
	}
}
