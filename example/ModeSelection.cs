/// <summary>
/// The game mode selection scene.
/// </summary>
public static partial class Game
{
    static void BuildGameModeSelection() => Placeholder("GameModeSelection");
}
