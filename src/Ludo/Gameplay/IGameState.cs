namespace GaltaRio.Ludo.Gameplay
{
	/// <summary>
	/// Board questions the match engine asks of whoever draws the board, since token positions are
	/// counted from each player's own start.
	/// </summary>
	public interface IGameState
	{
		bool isOnSameCell(Player aPlayerOne, int aTokenOne, Player aPlayerTwo, int aTokenTwo);
		bool isBlockedByJointToken(Player aPlayer, int aToken, int aNewPosition);
		bool canKillToken(Player aPlayerAttaker, int aTokenAttaker, Player aPlayerTarget, int aTokenTarget, int aNewPosition);
	}
}
