// Stand-in for the game's localisation manager (SodaCraft.Localizations): whether it has finished starting up.
namespace SodaCraft.Localizations
{
	public static partial class LocalizationManager
	{
		/// <summary>True once the game has loaded its localisation.</summary>
		public static bool Initialized { get; set; }
	}
}
