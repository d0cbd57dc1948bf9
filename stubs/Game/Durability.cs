// Stand-in for the game's item durability loss (ItemStatsSystem.Item.DurabilityLoss, kept in the item's Variables).
using System.Runtime.CompilerServices;

namespace ItemStatsSystem
{
	public partial class Item
	{
		public float DurabilityLoss
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => Variables.GetFloat("DurabilityLoss");
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => Variables.SetFloat("DurabilityLoss", value);
		}
	}

	public partial class CustomDataCollection
	{
		/// <summary>Sets the value; a missing key is added only when createNewIfNotExist is true.</summary>
		public void SetFloat(string key, float value, bool createNewIfNotExist)
		{
			if (createNewIfNotExist || Contains(key))
			{
				SetFloat(key, value);
			}
		}
	}
}
