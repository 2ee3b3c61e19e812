/*
 * Keeps one static instance per type T. The first Awake claims it and runs Initialize, and later
 * copies destroy their GameObject. The owner clears it and runs Shutdown on destroy or quit.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : class {
	public bool DontDestroy = false;
    
	private static T instance;

	public static T Instance {
		get {
			return instance;
		}
	}

	protected virtual void Awake() {
		if(instance != null) {
			Destroy(gameObject);
        } else {
            instance = this as T;
            if(DontDestroy) {
                DontDestroyOnLoad(gameObject);
            }
            Initialize();
        }
    }

    /// <summary>
    /// Sets the instance directly, without any component or Awake.
    /// </summary>
    public static void Mock(T mock) {
        instance = mock;
    }

	protected virtual void Initialize() { }
	protected virtual void Shutdown() { }

	protected virtual void OnDestroy() {
		if(instance as Singleton<T> == this) {
			instance = null;
            Shutdown();
        }
	}

    protected virtual void OnApplicationQuit() {
		if(instance as Singleton<T> == this) {
			instance = null;
            Shutdown();
        }
    }
}
