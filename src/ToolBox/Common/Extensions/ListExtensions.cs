using System.Collections.Generic;
using GaltaRio.ToolBox.Common.Utilities;

namespace GaltaRio.ToolBox.Common.Extensions
{
	public static class ListExtensions
	{
		public static T PickRandom<T>(this IList<T> aList)
		{
			return aList[Helpers.Range(Helpers.getRNG(), 0, aList.Count - 1)];
		}
	}
}
