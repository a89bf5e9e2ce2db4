// Stand-in for the UnityPooler package: GameObjectPool keeps clones of a template for reuse.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityPooler
{
	public static class GameObjectPool
	{
		private static readonly Dictionary<GameObject, Stack<GameObject>> s_Free = new Dictionary<GameObject, Stack<GameObject>>(ReferenceEqualityComparer.Instance);
		private static readonly Dictionary<GameObject, GameObject> s_TemplateOf = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

		static GameObjectPool() { Engine.Resetting += () => { s_Free.Clear(); s_TemplateOf.Clear(); }; }

		/// <summary>Makes n inactive clones ready for Get.</summary>
		public static void PopulatePool(GameObject template, int n)
		{
			for (int i = 0; i < n; i++) Release(Make(template));
		}

		/// <summary>A clone of the template (Instantiate, references inside it remapped) under the template's
		/// parent, active; a released clone is reused, otherwise a new one is made.</summary>
		public static GameObject Get(GameObject template)
		{
			GameObject go = null;
			if (s_Free.TryGetValue(template, out Stack<GameObject> free))
				while (free.Count > 0 && go == null) go = free.Pop();
			if (go == null) go = Make(template);
			go.SetActive(true);
			return go;
		}

		/// <summary>Deactivates the object and keeps it for the next Get of its template.</summary>
		public static void Release(GameObject go)
		{
			go.SetActive(false);
			if (!s_TemplateOf.TryGetValue(go, out GameObject template)) return;
			if (!s_Free.TryGetValue(template, out Stack<GameObject> free)) s_Free[template] = free = new Stack<GameObject>();
			if (!free.Contains(go)) free.Push(go);
		}

		private static GameObject Make(GameObject template)
		{
			GameObject go = Object.Instantiate(template, template.transform.parent);
			s_TemplateOf[go] = template;
			return go;
		}
	}
}
