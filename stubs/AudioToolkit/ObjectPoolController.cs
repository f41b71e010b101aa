// Stand-in for ClockStone's ObjectPoolController: no pool is kept; Instantiate and Destroy are
// handed on to Object.Instantiate and Object.Destroy.
using UnityEngine;

public static class ObjectPoolController
{
    public static GameObject Instantiate(GameObject prefab)
    {
        return Object.Instantiate(prefab) as GameObject;
    }

    public static void Destroy(GameObject obj)
    {
        Object.Destroy(obj);
    }

    // Warming a pool has nothing to do without a pool.
    public static void Preload(GameObject prefab)
    {
    }
}
