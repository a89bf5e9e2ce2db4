// Stand-in for Unity's rendering types the game touches: Canvas (sorting order) and Camera (Camera.main and
// the viewport mapping). Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public int sortingOrder;
	}

	public class Camera : Behaviour
	{
		/// <summary>The first active, enabled camera tagged "MainCamera"; null if there is none.</summary>
		public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }

		/// <summary>The camera looks at a screen-sized area centred on its own position, one world unit a pixel:
		/// (0,0) is the bottom-left corner of the view and (1,1) the top-right.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			return new Vector3(d.x / Screen.width + 0.5f, d.y / Screen.height + 0.5f, d.z);
		}
	}
}
