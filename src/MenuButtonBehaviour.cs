using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class MenuButtonBehaviour : MonoBehaviour
{
    public GameObject[] references;
    public string[] arguments;
    private bool waitAnim = false;
    private string animTrigger = "";
    private Animator animator;
    private int internalRef = 0;
    public TextMeshProUGUI highScore;

    public void CycleActiveRef(int change)
    {
        internalRef += change;
        if (internalRef >= references.Length)
        {
            internalRef = 0;
        }
        else if (internalRef < 0)
        {
            internalRef = references.Length - 1;
        }
        if (internalRef >= 0 && internalRef < references.Length)
            for (int i = 0; i < references.Length; i++)
            {
                if (i == internalRef)
                    SetActiveReference(i);
                else
                    SetInActiveReference(i);
            }
    }

    public void SetExclusiveReference(int referenceNum)
    {
        internalRef = referenceNum;
        CycleActiveRef(0);
    }

    public void SetActiveReference(int referenceNum)
    {
        if (waitAnim)
        {
            StartCoroutine(PlayAnimAndQueueFinish(referenceNum, "Active"));
            return;
        }
        references[referenceNum].SetActive(true);
    }

    public void SetInActiveReference(int referenceNum)
    {
        if (waitAnim)
        {
            StartCoroutine(PlayAnimAndQueueFinish(referenceNum, "InActive"));
            return;
        }
        references[referenceNum].SetActive(false);
    }

    public void WaitForAnimationOn(int referenceNum)
    {
        waitAnim = true;
        animator = references[referenceNum].GetComponent<Animator>();
    }

    public void SetAnimationTrigger(int stringReferenceNum)
    {
        animTrigger = arguments[stringReferenceNum];
    }
     
    IEnumerator PlayAnimAndQueueFinish(int refnum, string action)
    {
        if (animator.GetCurrentAnimatorStateInfo(0).loop)
            animator.SetTrigger(animTrigger);

        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
        {
            yield return null;
        }
        waitAnim = false;

        switch (action)
        {
            case "Active":
                SetActiveReference(refnum);
                break;
            case "InActive":
                SetInActiveReference(refnum);
                break;
            case "PlayAnim":
                break;
        }
    }

    public void OpenLink(string source)
    {
        Application.OpenURL(source);
    }
    
    public void ExitGame()
    {
        #if UNITY_EDITOR
        
        // during editor, break and exit play mode instead
        UnityEditor.EditorApplication.isPlaying = false;
        
        #else
        Application.Quit();
        #endif
    }
}
