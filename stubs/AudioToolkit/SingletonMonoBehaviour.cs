// Stand-in for ClockStone's SingletonMonoBehaviour<T>: Instance is the first live T (made on a new
// GameObject if none exists yet).
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_Instance;

    public static T Instance
    {
        get
        {
            if ((Object)s_Instance == null)
            {
                new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return s_Instance;
        }
    }

    protected virtual void Awake()
    {
        if ((Object)s_Instance == null)
        {
            s_Instance = this as T;
        }
    }
}
