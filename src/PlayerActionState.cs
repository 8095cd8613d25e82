/// <summary>
/// What a player's attack is doing; an ended action returns the state to Neutral.
/// </summary>
public enum PlayerActionState
{
    Neutral,
    Attacking,
    Charging
}
