namespace Board
{
	/// <summary>
	/// Board phase of the local game, in the order it normally moves through.
	/// </summary>
	public enum State
	{
		// The game has not started
		IDLE,
		// The game has started and a word has not been found yet
		SEARCHING_FOR_WORD,
		// The player has found a word and is checking its score
		WORD_VALIDATED,
		// THe game has ended
		GAME_ENDED
	}
}
