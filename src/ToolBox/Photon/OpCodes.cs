namespace GaltaRio.ToolBox.Photon
{
	/// <summary>
	/// Event codes of a player's moves and inputs, clear of the codes the match engine uses.
	/// </summary>
	public enum OpCodes : byte
	{
		PlayerMove = 150,
		PlayerInput = 151
	}

	public enum ParameterKey : byte
	{
		CustomData = 245
	}
}
