namespace InfinityEngine.Localization
{
	/// <summary>
	/// A localization key; its text is the current language's value for it.
	/// </summary>
	public class ISIString
	{
		public string Key { get; private set; }

		public ISIString(string aKey)
		{
			Key = aKey;
		}

		public override string ToString()
		{
			return ISILocalization.GetValueOf(Key);
		}

		public static implicit operator string(ISIString aString)
		{
			return aString.ToString();
		}
	}
}
