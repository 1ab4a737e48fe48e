/*
 * Pools a fixed set of tooltip panels. ReinitPanels hides them all and returns them to the queue,
 * and each AddInfo then takes the next free panel for a keyword not yet shown. Callers reset
 * before adding, so the panels match the text being built.
 */
using DralaLia;
using System.Collections.Generic;

public class KeywordsManagerUI : UIModule
{
    public KeywordsPanelUI[] allPanels;
    private List<KeywordsList.KeywordInfo> currentInfos = new List<KeywordsList.KeywordInfo>();
    private Queue<KeywordsPanelUI> availablePanels = new Queue<KeywordsPanelUI>();

    public void ReinitPanels()
    {
        currentInfos.Clear();

        for (int i = 0; i < allPanels.Length; i++)
        {
            allPanels[i].gameObject.SetActive(false);

            // The Contains check keeps a panel that is still unused from being queued twice when
            // reinit runs again.
            if (!availablePanels.Contains(allPanels[i]))
            {
                availablePanels.Enqueue(allPanels[i]);
            }
        }
    }

    public void AddInfo(KeywordsList.KeywordInfo newInfo)
    {
        // Once every panel is in use, a further keyword gets no tooltip.
        if (currentInfos.Contains(newInfo) || availablePanels.Count == 0)
        {
            return;
        }

        currentInfos.Add(newInfo);
        // Panels are handed out in queue order, so the first keywords added get the earliest
        // panels.
        KeywordsPanelUI nextPanel = availablePanels.Dequeue();
        nextPanel.SetUpPanel(newInfo);
        nextPanel.gameObject.SetActive(true);
    }
}
