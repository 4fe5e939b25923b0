/*
 * Its state lives on one instance behind the static API: Instance creates a new ObjectPoolManager
 * object if none exists, and Awake makes the latest awakened one current. Each prefab keys a stack
 * of inactive clones, and each live clone maps back to its prefab, which Recycle needs in order to
 * find the right stack.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Raldadex;
using UnityEngine;

// Reuses game objects: Spawn hands out an inactive clone of the prefab kept from an earlier Recycle (or a new
// one), placed and enabled; Recycle disables the clone and keeps it for the next Spawn of its prefab.
public class ObjectPoolManager : MonoBehaviour
{
    [Serializable]
    public class PoolItem
    {
        public GameObject ItemPrefab;
    }

    public List<PoolItem> PoolList = new List<PoolItem>();

    private static ObjectPoolManager _instance;

    private readonly Dictionary<GameObject, Stack<GameObject>> _pooledObjects = new Dictionary<GameObject, Stack<GameObject>>();
    private readonly Dictionary<GameObject, GameObject> _spawnedObjects = new Dictionary<GameObject, GameObject>();

    public static ObjectPoolManager Instance
    {
        get
        {
            // Unity's null check also treats a destroyed instance as null, so it is replaced as
            // well.
            if (_instance == null)
                _instance = new GameObject("ObjectPoolManager").AddComponent<ObjectPoolManager>();

            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    public static GameObject Spawn(GameObject prefab, Transform parent)
    {
        return Spawn(prefab, parent, Vector3.zero, Quaternion.identity);
    }

    public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 localPosition)
    {
        return Spawn(prefab, parent, localPosition, Quaternion.identity);
    }

    public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 localPosition, Quaternion localRotation)
    {
        return Instance.SpawnObject(prefab, parent, localPosition, localRotation);
    }

    public static void Recycle(GameObject obj)
    {
        Instance.RecycleObject(obj);
    }

    public static void Recycle(GameObject obj, float delay)
    {
        // The object is looked up only when the delay ends; if it was destroyed by then it is
        // ignored, and if it was already recycled it is no longer in the spawned map and gets
        // destroyed.
        MELRETRACoroutineController.DoAfterGivenTime(delay, () => Recycle(obj));
    }

    private GameObject SpawnObject(GameObject prefab, Transform parent, Vector3 localPosition, Quaternion localRotation)
    {
        Stack<GameObject> pool;
        if (!_pooledObjects.TryGetValue(prefab, out pool))
        {
            pool = new Stack<GameObject>();
            _pooledObjects.Add(prefab, pool);
        }

        GameObject obj = null;
        // Popping past nulls skips clones that were destroyed while pooled, since Unity's ==
        // treats them as null.
        while (obj == null && pool.Count > 0)
            obj = pool.Pop();

        if (obj == null)
        {
            // A new clone takes its world pose from the parent: local (0,1,0) under a parent at
            // (5,0,0) with no rotation or scale becomes (5,1,0).
            Vector3 position = parent != null ? parent.TransformPoint(localPosition) : localPosition;
            Quaternion rotation = parent != null ? parent.rotation * localRotation : localRotation;
            obj = Instantiate(prefab, position, rotation, parent);
        }
        else
        {
            // SetParent with false keeps the local values, which are then overwritten with the
            // requested ones.
            obj.transform.SetParent(parent, false);
            obj.transform.localPosition = localPosition;
            obj.transform.localRotation = localRotation;
        }

        _spawnedObjects[obj] = prefab;
        obj.SetActive(true);

        return obj;
    }

    private void RecycleObject(GameObject obj)
    {
        GameObject prefab;
        // Objects this pool did not spawn, or that were already recycled, are destroyed instead of
        // pooled, and null is ignored.
        if (obj == null || !_spawnedObjects.TryGetValue(obj, out prefab))
        {
            if (obj != null)
                Destroy(obj);
            return;
        }

        _spawnedObjects.Remove(obj);
        obj.SetActive(false);
        // The stack exists because SpawnObject created it for this prefab.
        _pooledObjects[prefab].Push(obj);
    }
}
