// Stand-in for the game's localisation manager (SodaCraft.Localizations, assembly SodaLocalization).
using System;
using UnityEngine;

namespace SodaCraft.Localizations
{
	public static partial class LocalizationManager
	{
		public static SystemLanguage CurrentLanguage { get; private set; } = SystemLanguage.English;

		public static event Action<SystemLanguage> OnSetLanguage;

		/// <summary>The game's language change: keeps the language and raises OnSetLanguage.</summary>
		public static void SetLanguage(SystemLanguage language)
		{
			CurrentLanguage = language;
			OnSetLanguage?.Invoke(language);
		}
	}
}
