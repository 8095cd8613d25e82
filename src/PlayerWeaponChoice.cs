/// <summary>
/// The weapons a player can pick, in the order PlayerModeler lists their models.
/// </summary>
public enum PlayerWeaponChoice
{
    Baguette,
    PaintBrush,
    Hammer,
    Flowers,
    FryingPan,
    Stick,
    WoodSword,
    Fish,
    DebugCube
}
