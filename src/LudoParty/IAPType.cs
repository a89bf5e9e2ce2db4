namespace GaltaRio.LudoParty
{
	/// <summary>
	/// What a shop item gives, taken from the catalog item's class ("coins", "gems",
	/// "xp_booster"); NONE for any other class.
	/// </summary>
	public enum IAPType
	{
		NONE,
		COINS,
		GEMS,
		XP_BOOSTER
	}
}
