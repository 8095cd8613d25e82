/*
 * Scores a goal against its player id when a ball enters and colors the parent mesh for that id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoalTrigger : MonoBehaviour
{
    public int playerId;
    public Material[] materialsByPlayer = new Material[5];

    AudioSource playOnGoal;

    public void SetAudioSource(AudioSource src) {
        playOnGoal = src;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Ball"))
        {
            // The collider stays off for 2 s of unscaled time, so one ball entry scores once.
            gameObject.GetComponent<Collider>().enabled = false;
            GameModeManager.AddScore(playerId, -30);

            playOnGoal?.Play();

            StartCoroutine(ColliderCheck());
        }
    }

    IEnumerator ColliderCheck()
    {
        yield return new WaitForSecondsRealtime(2f);
        gameObject.GetComponent<Collider>().enabled = true;
    }

    public void Recolor()
    {
        // Id -1 maps to slot 0 and ids 0 to 3 map to slots 1 to 4.
        gameObject.transform.parent.GetComponent<MeshRenderer>().material = materialsByPlayer[playerId + 1]; //adjust for -1 slot
    }
}
