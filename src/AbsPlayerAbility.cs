/*
 * Base for player abilities, each taking analog, index or strength input through overloads.
 */
using UnityEngine;


public abstract class AbsPlayerAbility : MonoBehaviour {
    public abstract void ReceiveInput(Vector2 analogInput);
    public abstract void ReceiveInput(int index);
    public abstract void ReceiveInput(float strength);
}
