// Stand-in for the game's price of a thing (Duckov.Economy.Cost): money and items with their amounts.
namespace Duckov.Economy
{
	public partial struct Cost
	{
		public long money;
		public ItemEntry[] items;

		public partial struct ItemEntry
		{
			public int id;
			public long amount;
		}
	}
}
