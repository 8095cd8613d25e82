/// <summary>
/// Held by PlayerStateHandler; no detail state is used yet.
/// </summary>
public enum PlayerDetailState
{
}
