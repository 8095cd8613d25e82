/*
 * Frames all targets each LateUpdate. The camera eases toward the center of their bounding box
 * plus offset and eases field of view from their horizontal spread. A set static zoomInOn
 * overrides both with its position and a spread of zero.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class MultiplayerCamera : MonoBehaviour {
    public float smoothTime = .5f;

    public List<Transform> targets;

    public Vector3 offset;

    private Vector3 velocity;
    private Camera cam;

    public float minZoom = 40f;
    public float maxZoom = 10f;
    public float zoomLimiter = 50f;

    public static Transform zoomInOn;

    void Start() {
        // A static field keeps its value across scene loads, so it is cleared on start.
        zoomInOn = null;
        cam = GetComponent<Camera>();
    }

    void LateUpdate() {
        if(targets.Count == 0)
            return;
		Move();
      	Zoom();
    }

    void Zoom() {
        // Maps an x spread of 0 to 50 onto a field of view of 10 to 40. A 25-unit spread gives 25,
        // and 50 or more clamps to 40.
        float newZoom = Mathf.Lerp(maxZoom, minZoom, GetGreatestDistance() / zoomLimiter);
        
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, newZoom, Time.deltaTime);
    }

    float GetGreatestDistance() {
        if(zoomInOn != null) {
            return 0;
        }

        // Starting at the first target with zero size keeps the world origin out of the bounds.
        var bounds = new Bounds(targets[0].position, Vector3.zero);
        
        for(int i = 0; i < targets.Count; i++) {
            bounds.Encapsulate(targets[i].position);
        }

        return bounds.size.x;
    }

    void Move() {
        var centerPoint = GetCenterPoint()+offset;
        transform.position = Vector3.SmoothDamp(transform.position, centerPoint, ref velocity, smoothTime);
    }

    Vector3 GetCenterPoint() {
        if(zoomInOn != null) {
            return zoomInOn.position;
        }

        if(targets.Count == 1) {
            return targets[0].position;
        }

        var bounds = new Bounds(targets[0].position, Vector3.zero);
        for(int i = 0; i < targets.Count; i++) {
            bounds.Encapsulate(targets[i].position);
        }
        return bounds.center;
    }
}
