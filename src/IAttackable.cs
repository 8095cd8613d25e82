using UnityEngine;

/// <summary>
/// Something a weapon can hit that is not a player. Returns the value the hit leaves, such as a speed.
/// </summary>
public interface IAttackable
{
    float GotHit(Vector3 hitDirection, float hitStrength, bool charged = false);
}
