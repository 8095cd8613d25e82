/*
 * Pools objects carrying LookAtMeAllwaysSenpai. Each one is initialized with this pool and the
 * player transform, both for objects present at Start and for objects added as the pool grows.
 */
using UnityEngine;

public class MarkerPool : ObjectPool {

	public new void Start() {
        foreach(GameObject target in getAllPooledObjects()) {
            target.GetComponent<LookAtMeAllwaysSenpai>().Initialize(this, player);
        }
    }

    public Transform player;
    
    /// <summary>
    /// Returns the pooled object's marker after assigning its target and index.
    /// </summary>
    public LookAtMeAllwaysSenpai GetPooledObjectComponent(Transform target, int index) {
        var markerObj = GetPooledObject();
        var marker = markerObj.GetComponent<LookAtMeAllwaysSenpai>();

        marker.Set(target, index);
        return marker;
    }

    protected override GameObject AddNewObjectToPool(bool activate = false) {
        // This override gives objects created after Start the same initialization.
        GameObject obj = base.AddNewObjectToPool(activate);
        obj.GetComponent<LookAtMeAllwaysSenpai>().Initialize(this, player);
        return obj;
    }
}
