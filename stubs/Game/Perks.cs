// Stand-in for the game's perk requirements (Duckov.PerkTrees.PerkRequirement): how long an upgrade takes.
using System;
using System.Runtime.CompilerServices;

namespace Duckov.PerkTrees
{
	public partial class PerkRequirement
	{
		/// <summary>The stored time, in ticks.</summary>
		public long requireTime;

		public TimeSpan RequireTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => TimeSpan.FromTicks(requireTime);
		}
	}
}
