/// <summary>
/// The main menu scene.
/// </summary>
public static partial class Game
{
    static void BuildMainMenu() => Placeholder("MainMenu");
}
