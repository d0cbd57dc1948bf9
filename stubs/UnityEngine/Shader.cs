// Stand-in for the Unity engine's Shader: global shader values, kept in memory until EngineLoop.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		private static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();

		static Shader()
		{
			EngineLoop.OnReset += s_GlobalFloats.Clear;
		}

		public static void SetGlobalFloat(string name, float value) => s_GlobalFloats[name] = value;

		public static float GetGlobalFloat(string name) => s_GlobalFloats.TryGetValue(name, out float v) ? v : 0f;
	}
}
