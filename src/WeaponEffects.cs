using UnityEngine;

/// <summary>
/// This class triggers the effect on the weapons once the charging and charged are behaving.
/// This is an individual particle effect, where this class is the holder of it.
/// The effects are weapon based not body, so swinging hurts and charging aswell.
/// </summary>
public class WeaponEffects : MonoBehaviour
{
    public ParticleSystem weaponCharged;
    public ParticleSystem weaponCharging;
    public ParticleSystem weaponChargedBurst;

    public ParticleSystem weaponChargeAttack;
    
    PlayerStateHandler master;
    void Start()
    {    
        master = gameObject.GetComponentInParent<PlayerStateHandler>();
        // Subscription waits for the spawner to finish, since the holder's events may not be ready
        // before then.
        PlayerSpawner.PlayerSpawnerFinished += Attach;
    }
    private void OnDestroy()
    {
        PlayerSpawner.PlayerSpawnerFinished -= Attach;
    }

    /// <summary>
    /// This method subscribes the class instance to its holder player.
    /// </summary>
    private void Attach()
    {
        master.PlayerChargeAttackReady += ActivateParticles;
        master.PlayerChargeAttackEnd += DeactivateParticles;

        master.PlayerChargeAttackStart += ActivateChargingParticles;
        // Reaching full charge ends the charging effect and starts the charged effect.
        master.PlayerChargeAttackReady += DeactivateChargingParticles;
        master.PlayerChargeAttackEnd += DeactivateChargingParticles;

        master.PlayerLargeAttacks += ActivateAttackParticles;
    }

    private void ActivateParticles()
    {
        weaponCharged?.Play();
        weaponChargedBurst?.Play();
    }
    private void DeactivateParticles()
    {
        weaponCharged?.Stop();
    }
    private void ActivateChargingParticles()
    {
        weaponCharging?.Play();
    }
    private void DeactivateChargingParticles()
    {
        weaponCharging?.Stop();
    }
    private void ActivateAttackParticles()
    {
        weaponChargeAttack?.Play();
    }
}
