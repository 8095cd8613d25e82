/// <summary>
/// The characters a player can pick, in the order PlayerModeler lists their models.
/// </summary>
public enum PlayerModelChoice
{
    Human,
    Panda,
    Cat,
    Doll,
    Chameleon,
    Unicorn
}
