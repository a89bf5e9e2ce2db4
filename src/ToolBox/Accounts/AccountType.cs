namespace GaltaRio.ToolBox.Accounts
{
	/// <summary>
	/// How the local player signed in; UNKNOWN until a login succeeds.
	/// </summary>
	public enum AccountType
	{
		UNKNOWN,
		GUEST,
		FACEBOOK,
		GOOGLEPLAY,
		GAMECENTER
	}
}
