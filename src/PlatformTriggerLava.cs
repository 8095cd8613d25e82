/*
 * Gives a platform a random look when it loads, using one mesh and material pair from the list
 * and, if enabled, a turn about the up axis by a multiple of ninety degrees. It also sets any
 * Player-tagged object that collides with it back to the regular control state.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformTriggerLava : MonoBehaviour
{
    public List<Model> differentStones = new List<Model>();

    public bool rotateNinetyRandomly = true;

    Renderer r;

    MeshFilter mf;

    private void Awake()
    {
        mf = GetComponent<MeshFilter>();
        r = GetComponent<Renderer>();
        RandomizeStone();
    }

    void RandomizeStone()
    {
        // The list needs at least one entry, because the integer Random.Range excludes its upper
        // bound.
        Model chosenModel = differentStones[Random.Range(0, differentStones.Count)];

        mf.mesh = chosenModel.mesh;
        r.material = chosenModel.mat;

        if (rotateNinetyRandomly)
        {
            // Random.Range(0, 3) with integers gives 0, 1 or 2, so the turn is 0, 90 or 180
            // degrees and never 270.
            transform.Rotate(Vector3.up, Random.Range(0, 3) * 90f);
        }
    }

    [System.Serializable]
    public struct Model
    {
        public Mesh mesh;
        public Material mat;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            collision.gameObject.GetComponent<PlayerStateHandler>().controlState = PlayerControlState.Regular;
        }
    }
}
