// Stand-in for the game's clock (GameClock, core assembly): in-game time that runs with the frames, and the real time played.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class GameClock : MonoBehaviour
{
	private double gameTime;
	private double realTimePlayed;

	/// <summary>In-game seconds elapsed.</summary>
	public double GameTime => gameTime;

	/// <summary>Real seconds played.</summary>
	public double RealTimePlayed => realTimePlayed;

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void Update()
	{
		gameTime += Time.deltaTime;
		realTimePlayed += Time.unscaledDeltaTime;
	}
}
