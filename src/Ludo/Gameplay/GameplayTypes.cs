namespace GaltaRio.Ludo.Gameplay
{
	/// <summary>
	/// The rules of a match. The value travels in the room properties used for matchmaking.
	/// </summary>
	public enum GameType
	{
		None = 0,
		Classic = 1,
		Master = 2,
		Quick = 3
	}

	public enum PlayerType
	{
		Local,
		Remote,
		Bot,
		Native
	}

	public enum Team : byte
	{
		None = 0,
		One = 1,
		Two = 2,
		Three = 3,
		Four = 4
	}

	/// <summary>
	/// A seat on the board; 1 to 4 follow the turn order.
	/// </summary>
	public enum Corner : byte
	{
		None = 0,
		BottomLeft = 1,
		BottomRight = 2,
		TopRight = 3,
		TopLeft = 4
	}
}
