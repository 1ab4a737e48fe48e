/*
 * Shows an integer count followed by an optional suffix in a Text. The label is rewritten on
 * enable and after every change.
 */
using UnityEngine;
using UnityEngine.UI;

public class CounterUI : MonoBehaviour
{
    public Text text;
    private int currentCount;

    public string Suffix { get; set; }

    void OnEnable()
    {
        RefreshText();
    }

    public void RefreshText()
    {
        // A null Suffix concatenates as empty; count 3 with suffix "x" shows "3x".
        if (text)
            text.text = currentCount + Suffix;
    }

    public virtual void RefreshCount(int newVal)
    {
        currentCount = newVal;
        RefreshText();
    }

    public virtual void Increment()
    {
        currentCount++;
        RefreshText();
    }

    public virtual void Reset()
    {
        currentCount = 0;
        RefreshText();
    }
}
