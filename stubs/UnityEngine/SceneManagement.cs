// Stand-in for the engine's scene management (UnityEngine.SceneManagement): the active scene, LoadScene and sceneLoaded.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive,
	}

	public partial struct Scene
	{
		private string m_Name;

		internal Scene(string name)
		{
			m_Name = name;
		}

		public string name => m_Name ?? "";
	}

	public static partial class SceneManager
	{
		private static Scene s_Active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager()
		{
			EngineLoop.OnReset += () =>
			{
				s_Active = default;
				sceneLoaded = null;
			};
		}

		public static Scene GetActiveScene() => s_Active;

		/// <summary>Makes the named scene the active one and raises sceneLoaded.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			s_Active = new Scene(sceneName);
			sceneLoaded?.Invoke(s_Active, mode);
		}
	}
}
