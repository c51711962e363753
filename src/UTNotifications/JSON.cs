using UnityEngine;
#if NETFX_CORE
using Windows.Storage;
#endif
using SimpleJSON;

namespace UTNotifications
{
	public static class JSON
	{
		public static JSONNode Parse (string aJSON)
		{
			return JSONNode.Parse (aJSON);
		}

	}
}
