using UnityEngine;

namespace GaltaRio.ToolBox.Common.Core
{
	/// <summary>
	/// One object of type T per scene. Instance finds it, or creates it, and initializes it once.
	/// </summary>
	public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
	{
		private static T _instance;
		private bool _initialized = false;

		public static T Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = FindObjectOfType<T>();
					if(_instance == null)
					{
						_instance = new GameObject(typeof(T).Name).AddComponent<T>();
					}
				}
				_instance._initializeOnce();
				return _instance;
			}
		}

		protected virtual void Awake()
		{
			if(_instance == null)
			{
				_instance = (T)this;
			}
			_initializeOnce();
		}

		private void _initializeOnce()
		{
			if(!_initialized)
			{
				_initialized = true;
				DontDestroyOnLoad(gameObject);
				initialize();
			}
		}

		protected virtual void initialize()
		{
		}
	}
}
