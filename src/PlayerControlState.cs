/// <summary>
/// The control states a player passes through; PlayerStateHandler switches between them.
/// </summary>
public enum PlayerControlState
{
    Regular,
    Hitted,
    Stunned,
    Invulnerable,
    Killed
}
