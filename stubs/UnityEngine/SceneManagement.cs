// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes load through the builders
// that the host registered with Engine.RegisterScene, on the next frame as Unity does.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly Engine.SceneData m_data;

		internal Scene(Engine.SceneData data) { m_data = data; }

		public string name { get { return m_data?.name; } }

		public int buildIndex { get { return m_data == null ? -1 : m_data.buildIndex; } }

		public bool isLoaded { get { return m_data != null && m_data.isLoaded; } }

		public bool IsValid() { return m_data != null; }

		/// <summary>
		/// An invalid scene gives an empty array here and an unloaded one its list of roots, where
		/// Unity throws an ArgumentException for both.
		/// </summary>
		public GameObject[] GetRootGameObjects() { return m_data == null ? new GameObject[0] : m_data.roots.ToArray(); }
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static void OnLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }

		internal static void ClearHandlers() { sceneLoaded = null; }

		public static Scene GetActiveScene() { return new Scene(Engine.s_active); }

		public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(Engine.LoadedScene(buildIndex)); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Engine.RequestLoad(sceneBuildIndex, mode, null);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			Engine.RequestLoad(sceneBuildIndex, mode, op);
			return op;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
}
