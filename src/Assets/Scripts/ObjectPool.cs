/*
 * Keeps instances of one Resources prefab, which are inactive from the start. Give hands out the
 * first inactive one, or instantiates and keeps a new one when all are in use, then activates it
 * and calls OnGive. PooledObject.Recycle returns an instance by deactivating it. Destroyed
 * instances compare equal to null and are passed over.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool<T> where T : PooledObject
{
    private T prefab;
    private List<T> objects = new List<T>();

    public ObjectPool(string prefabName, int count)
    {
        prefab = Resources.Load<T>(prefabName);
        for (int i = 0; i < count; i++)
        {
            T instance = Object.Instantiate(prefab);
            instance.gameObject.SetActive(false);
            objects.Add(instance);
        }
    }

    public T Give()
    {
        T instance = objects.Find(o => o != null && !o.gameObject.activeSelf);
        if (instance == null)
        {
            instance = Object.Instantiate(prefab);
            objects.Add(instance);
        }
        instance.gameObject.SetActive(true);
        instance.OnGive();
        return instance;
    }
}
