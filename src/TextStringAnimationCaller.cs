/*
 * Sets a TextMeshPro label to one of a fixed list of strings, chosen by index.
 */
using TMPro;
using UnityEngine;

public class TextStringAnimationCaller : MonoBehaviour
{
    public TextMeshProUGUI textToModify;
    public string[] allStringOptions;

    public void ChangeStringTo(int index)
    {
        // An index outside the list leaves the text unchanged.
        if(index >= 0 && index < allStringOptions.Length)
            textToModify.text = allStringOptions[index];
    }
}
