/// <summary>
/// The lobby scene, CharacterSelection.
/// </summary>
public static partial class Game
{
    static void BuildCharacterSelection() => Placeholder("CharacterSelection");
}
