/*
 * Fires UnityEvents when an AudioSource's playback time passes each trigger's time. Awake starts
 * one coroutine per trigger. A trigger with a required clip is dropped if the source holds a
 * different clip at that moment. A trigger is marked active while it waits, which lets
 * SkipAudioToLastTrigger jump playback to the latest pending time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MusicSyncEffect : MonoBehaviour
{
    [Serializable]
    public class MusicSyncTrigger
    {
        public UnityEvent eventsToTrigger;
        public float timeToTrigger;
        public AudioClip optionalRequiredClip;
        private bool isActive = false;

        public void SetState(bool state)
        {
            isActive = state;
        }

        public bool IsWaiting()
        {
            return isActive;
        }
    }

    public AudioSource sourceToListen;
    public List<MusicSyncTrigger> triggers;
    
    void Awake()
    {
        for (int i = 0; i < triggers.Count; i++)
        {
            StartCoroutine(WaitUntilSyncedDuration(triggers[i]));
        }
    }

    IEnumerator WaitUntilSyncedDuration(MusicSyncTrigger mst)
    {
        // The clip is checked only once, so changing the source's clip later does not bring back a
        // dropped trigger.
        if (mst.optionalRequiredClip != null)
            if (sourceToListen.clip != mst.optionalRequiredClip)
                yield break;
        mst.SetState(true);
        yield return new WaitUntil(() =>
        {
            // Checked every frame against the current playback position in seconds.
            return sourceToListen.time >= mst.timeToTrigger;
        });

        mst.eventsToTrigger?.Invoke();
        // Clearing the state takes the trigger out of consideration for skipping.
        mst.SetState(false);
    }

    public void SkipAudioToLastTrigger()
    {
        float lastTime = 0;
        for (int i = 0; i < triggers.Count; i++)
        {
            if(triggers[i].IsWaiting())
            {
                float time = triggers[i].timeToTrigger;
                if (time > lastTime)
                    lastTime = time;
            }
        }
        
        // Playback only ever moves forward. With waiting triggers at 5 and 12 and time at 3, it
        // jumps to 12 and both fire.
        if(lastTime > 0 && sourceToListen.time < lastTime)
            sourceToListen.time = lastTime;    
    }
}
