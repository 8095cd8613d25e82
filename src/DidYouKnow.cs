/*
 * Shows a trivia line, picking a category by weight and then a line uniformly within it.
 */
using UnityEngine;
using TMPro;

using Random = UnityEngine.Random;

public class DidYouKnow : MonoBehaviour
{
    [System.Serializable]
    public class TriviaCategory
    {
        public string categoryName = "Optional";
        [TextAreaAttribute]
        public string[] categoryLines = new string[0];
        [Header("Use weight to determine probability.")]
        public int categoryWeight = 10;
    }

    public bool automaticallyRandomizeOnAwake = true;

    [SerializeField]
    TriviaCategory[] categories;
    public TextMeshProUGUI displayText;

    int fullWeight;

    private void Start()
    {
        InitializeCategories();

        if (automaticallyRandomizeOnAwake)
        {
            DisplayRandomLine();
        }
    }

    private void InitializeCategories()
    {
        for (int i = 0; i < categories.Length; i++)
        {
            // fullWeight becomes the sum of all weights; for example, weights 10 and 30 give 40.
            fullWeight += categories[i].categoryWeight;
        }
    }
    public void DisplayRandomLine()
    {
        int r = Random.Range(0, fullWeight);
        int rememberCounter = -1;
        // Subtracting weights until r goes negative picks the category whose range holds r. With
        // weights 10 and 30, r = 25 drops to 15 after category 0 and to -15 after category 1,
        // which is chosen; any r below 10 picks category 0.
        while (r >= 0)
        {
            rememberCounter++;
            if (rememberCounter >= categories.Length)
            {
                rememberCounter = 0;
            }
            r -= categories[rememberCounter].categoryWeight;            
        }
        string line = categories[rememberCounter].categoryLines[Random.Range(0, categories[rememberCounter].categoryLines.Length)];
        DisplayLine(line);
    }

    public void DisplayLine(string line)
    {
        displayText.text = line;
    }
}
