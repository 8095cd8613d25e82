/// <summary>
/// One level scene for each game mode other than Battle.
/// </summary>
public static partial class Game
{
    static void RegisterModeLevels()
    {
    }
}
