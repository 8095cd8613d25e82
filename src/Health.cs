/*
 * Tracks a stun meter clamped to 0..30 with a normalized copy, and raises StunMeterEvent when the
 * value changes. StunDecay is started as a coroutine by an owning component. It drains 0.5 every
 * 0.3 s while parent is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Health
{
    private const float MAXSTUNMETER = 30f;
    public delegate void StunMeter();
    public StunMeter StunMeterEvent;

    public GameObject parent;
    public float stunMeter;
    public float normalizedStunValue;
    public bool exists;
    public int playerLimit = 4;
    public float valueDecrease = 0.5f;
    public float decreaseIntervalTime = 0.3f;
    public bool isDead = true;

    public Health() {
        stunMeter = 0f;
    }

    public IEnumerator StunDecay() {
        while(parent != null) {
            yield return new WaitForSeconds(decreaseIntervalTime);
            StunMeterValue(-valueDecrease);
        }
    }

    private void RestrictValue() {
        stunMeter = Mathf.Clamp(stunMeter, 0, MAXSTUNMETER);
        normalizedStunValue = stunMeter / MAXSTUNMETER;
    }

    /// <summary>
    /// Adds to stun meter. Returns TRUE when one player can catch another
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool StunMeterValue(float value) {
        float prev = stunMeter;
        stunMeter+=value;
        RestrictValue();

        // An unchanged value, such as decay while already at 0, returns false without firing the
        // event.
        if(stunMeter == prev) {
            return false;
        }

        StunMeterEvent?.Invoke();

        bool died = stunMeter >= MAXSTUNMETER;

        if(died) {
            // The event fires before this reset, so listeners see the full meter. For example, 29
            // plus 5 clamps to 30, returns true and leaves 0.001.
            stunMeter = 0.001F;
        }

        return died;
    }
}
