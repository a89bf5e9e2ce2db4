/*
 * Returns the element at a random index from 0 to Count - 1, drawn from the generator Helpers
 * shares.
 */
using System.Collections.Generic;
namespace GaltaRio.ToolBox.Common.Extensions
{
	public static class ListExtensions
	{
		public static T PickRandom<T>(this IList<T> aList)
		{
			return aList[Utilities.Helpers.Range(Utilities.Helpers.getRNG(), 0, aList.Count - 1)];
		}
	}
}
