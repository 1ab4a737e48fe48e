/*
 * Fills a tooltip panel with a keyword's localization terms. The title term goes on one Localize
 * component and the same description term on every description component.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class KeywordsPanelUI : MonoBehaviour
{
    public Localize titleText;
    public Localize[] descriptionText;

    public KeywordsList.KeywordInfo CurrentInfo { get; private set; }

    public void SetUpPanel(KeywordsList.KeywordInfo keywordInfo)
    {
        CurrentInfo = keywordInfo;

        titleText.Term = CurrentInfo.keywordTitleTerm;

        for (int i=0; i<descriptionText.Length; i++)
        {
            descriptionText[i].Term = CurrentInfo.keywordDescTerm;
        }
    }
}
