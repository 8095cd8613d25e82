using UnityEngine;

/// <summary>
/// An assembly class to try
/// </summary>
public class WeaponEffectSet : MonoBehaviour
{
    /// <summary>
    /// Serialized slots for the particle systems used across the charge and attack phases; none is
    /// required.
    /// </summary>
    public ParticleSystem charging;
    public ParticleSystem chargedBurst;
    public ParticleSystem charged;
    public ParticleSystem release;
    public ParticleSystem whiff;
}
