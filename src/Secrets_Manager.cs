using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the secret rooms (secret_list, filled in the Inspector, index = num_secret) and makes
/// their items in the secrets page.
/// </summary>
public class Secrets_Manager : MonoSingleton<Secrets_Manager>
{
	public UI_SecretsItem prefab_secret;
	public List<Info_Secret> secret_list = new List<Info_Secret>();

	/// <summary>The items of the secrets page by secret index; null until created.</summary>
	public static UI_SecretsItem[] SecretList { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		SecretList = new UI_SecretsItem[secret_list.Count];
	}

	public void CreateAllSecrets()
	{
		for (int i = 0; i < secret_list.Count; i++)
		{
			UI_SecretsItem item = Instantiate(prefab_secret, MenuManager.UIMainController.Container_Prefab_Secrets);
			item.transform.localScale = Vector3.one;
			item.iInfo_Secret = secret_list[i];
			item.num_text.text = (secret_list[i].num_secret + 1).ToString();
			item.lvl_text.text = secret_list[i].lvl_to_unlock.ToString();
			item.Update_Secret();
			SecretList[i] = item;
		}
	}
}
