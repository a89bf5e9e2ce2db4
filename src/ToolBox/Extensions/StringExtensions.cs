namespace GaltaRio.ToolBox.Extensions
{
	public static class StringExtensions
	{
		/// <summary>
		/// Same as MiscUtility.DigitGroup3: "1234567" gives "1,234,567".
		/// </summary>
		public static string DigitGroup3(this string aInput)
		{
			return MiscUtility.DigitGroup3(aInput);
		}
	}
}
