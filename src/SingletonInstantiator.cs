/*
 * Bootstraps the game's manager singletons from prefabs when its object wakes. For each manager it
 * instantiates the prefab only if that type reports no existing instance and the prefab field is
 * assigned, so placing this in several scenes or reloading one does not create duplicates, and an
 * empty field simply skips that manager. Creation follows the order of the checks in Awake, not
 * the order of the fields.
 */
using UnityEngine;

public class SingletonInstantiator : MonoBehaviour {

	public GameManager m_gameManagerPrefab;
	public NetworkManager m_networkManagerPrefab;
	public MenuManager m_menuManagerPrefab;
	public AIManager m_AiManagerPrefab;
	public LevelManager m_levelManagerPrefab;
	public SaveManager m_saveManagerPrefab;
	public InputManager m_inputManagerPrefab;
	public LocalizationManager m_localizationManagerPrefab;
	public VizirManager m_vizirManagerPrefab;
	public SoundManager m_soundManagerPrefab;
	public ResourceManager m_resourceManagerPrefab;
	public AdsManager m_adsManagerPrefab;
	public StoreManager m_storeManagerPrefab;
	public IAPManager m_IAPManagerPrefab;
	public Success_Manager m_SuccessManagerPrefab;
	public Secrets_Manager m_Secrets_ManagerPrefab;
	public U_Analytics m_U_AnalyticsPrefab;
	public SpriteManager m_spriteManagerPrefab;
	public LogManager m_logManager;
	public NotificationManager m_notificationManager;

	void Awake()
	{ //Do not warn this is voluntary use of Singletons design pattern
		// The log manager is created first; Instantiate runs an active prefab's Awake at once, so
		// each manager's Awake can only find managers created above it.
		if(!LogManager.instanceExists && m_logManager != null)
			Instantiate(m_logManager);
		if(!NetworkManager.instanceExists && m_networkManagerPrefab != null)
			Instantiate(m_networkManagerPrefab);
		if(!LevelManager.instanceExists && m_levelManagerPrefab != null)
			Instantiate(m_levelManagerPrefab);
		if(!SaveManager.instanceExists && m_saveManagerPrefab != null)
			Instantiate(m_saveManagerPrefab);
		// Declared first among the fields but created fifth, after the log, network, level and
		// save managers; reordering these checks changes which managers exist when each Awake
		// runs.
		if(!GameManager.instanceExists && m_gameManagerPrefab != null)
			Instantiate(m_gameManagerPrefab);
		if(!MenuManager.instanceExists && m_menuManagerPrefab != null)
			Instantiate (m_menuManagerPrefab);
		if(!AIManager.instanceExists && m_AiManagerPrefab != null)
			Instantiate (m_AiManagerPrefab);
		if(!InputManager.instanceExists && m_inputManagerPrefab != null)
			Instantiate (m_inputManagerPrefab);
		if(!LocalizationManager.instanceExists && m_localizationManagerPrefab != null)
			Instantiate(m_localizationManagerPrefab);
		if(!VizirManager.instanceExists && m_vizirManagerPrefab != null)
			Instantiate(m_vizirManagerPrefab);
		if(!SoundManager.instanceExists && m_soundManagerPrefab != null)
			Instantiate(m_soundManagerPrefab);
		if(!ResourceManager.instanceExists && m_resourceManagerPrefab != null)
			Instantiate(m_resourceManagerPrefab);
		if (!AdsManager.instanceExists && m_adsManagerPrefab != null)
            Instantiate(m_adsManagerPrefab);
		if (!StoreManager.instanceExists && m_storeManagerPrefab != null)
            Instantiate(m_storeManagerPrefab);
		if (!IAPManager.instanceExists && m_IAPManagerPrefab != null)
            Instantiate(m_IAPManagerPrefab);
		if(!Success_Manager.instanceExists && m_SuccessManagerPrefab != null)
			Instantiate(m_SuccessManagerPrefab);
		if(!Secrets_Manager.instanceExists && m_Secrets_ManagerPrefab != null)
			Instantiate(m_Secrets_ManagerPrefab);
		if(!U_Analytics.instanceExists && m_U_AnalyticsPrefab != null)
			Instantiate(m_U_AnalyticsPrefab);
		if(!SpriteManager.instanceExists && m_spriteManagerPrefab != null)
			Instantiate(m_spriteManagerPrefab);
		// Created last, so every other assigned manager already exists when it wakes.
		if(!NotificationManager.instanceExists && m_notificationManager != null)
			Instantiate(m_notificationManager);
		
	}
}
