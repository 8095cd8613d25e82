using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of a prefab under this object. Inactive copies are free; GetPooledObject hands one
/// out active and grows the pool when none is free.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    public GameObject prefab;
    public int amount = 4;

    private List<GameObject> pooledObjects = new List<GameObject>();

    /// <summary>
    /// Fills the pool before any Start runs.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < amount; i++)
        {
            AddNewObjectToPool();
        }
    }

    public List<GameObject> getAllPooledObjects()
    {
        return pooledObjects;
    }

    public GameObject GetPooledObject()
    {
        foreach (GameObject obj in pooledObjects)
        {
            if (!obj.activeSelf)
            {
                obj.SetActive(true);
                return obj;
            }
        }
        return AddNewObjectToPool(true);
    }

    protected virtual GameObject AddNewObjectToPool(bool activate = false)
    {
        GameObject obj = Instantiate(prefab, transform);
        obj.SetActive(activate);
        pooledObjects.Add(obj);
        return obj;
    }
}
