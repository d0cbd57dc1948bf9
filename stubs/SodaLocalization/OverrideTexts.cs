// Stand-in for the game's localisation manager (SodaCraft.Localizations): the texts mods put over the game's own, by key.
using System.Collections.Generic;

namespace SodaCraft.Localizations
{
	public static partial class LocalizationManager
	{
		public static Dictionary<string, string> overrideTexts = new Dictionary<string, string>();
	}
}
