/// <summary>
/// A surface players colour by touching it; the owner is the player id of the last paint, -1 for none.
/// </summary>
public interface IPaintable
{
    int GetOwner();
    void Paint(int colorId);
}
