/*
 * Once at Awake, reads the Windows keyboard layout of the foreground window's thread through
 * user32 and looks it up in layoutBindings. On the first Rewired player it enables the rule set
 * tagged with the matching name and disables the one that was active. If nothing matches, the
 * default tag is used. currentRewiredLayout records which tag is enabled, and ChangeLayout relies
 * on it to find the set to turn off.
 */
using Magic.Helpers;
using Rewired;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class KeyboardLayoutManager : MonoBehaviour
{
    [Serializable]
    public class LayoutInfo
    {
        public string debugName;
        public int windowsKeyboardLayoutID;
        public string rewiredLayoutRulesName;
    }

    public string rewiredDefaultLayoutRulesName;
    public LayoutInfo[] layoutBindings;

    private int currentKeyboardLayoutID = 0; //Just to init
    private string currentRewiredLayout = "Default";

	[DllImport("user32.dll")]
	static extern IntPtr GetForegroundWindow();

	[DllImport("user32.dll")]
	static extern uint GetWindowThreadProcessId(IntPtr hwnd, IntPtr proccess);

	[DllImport("user32.dll")]
	static extern IntPtr GetKeyboardLayout(uint thread);

	void Awake()
    {
        try
        {
			// The low word of the layout handle is the language identifier, so the mask keeps only
			// that part for comparison with windowsKeyboardLayoutID.
			int newID = GetKeyboardLayout(GetWindowThreadProcessId(
			GetForegroundWindow(), IntPtr.Zero)).ToInt32() & (0xffff);

			if (currentKeyboardLayoutID == 0 || currentKeyboardLayoutID != newID)
            {
                currentKeyboardLayoutID = newID;
                CheckLayoutBindings();
            }
        }
        catch(Exception e)
        {
            // Any exception from the native calls or the layout switch is logged, and the Rewired
            // layout is left as it was.
            MagicDebug.DebugLogException(e);
        }
    }

    void CheckLayoutBindings()
    {
        // The first binding with a matching id wins and stops the search.
        for (int i=0; i<layoutBindings.Length; i++)
        {
            if (currentKeyboardLayoutID == layoutBindings[i].windowsKeyboardLayoutID)
            {
                ChangeLayout(layoutBindings[i].rewiredLayoutRulesName);
                return;
            }
        }

        // Without a match the default is applied only when it is not already the active tag.
        if (currentRewiredLayout != rewiredDefaultLayoutRulesName)
        {
            ChangeLayout(rewiredDefaultLayoutRulesName);
        }
    }

    public void ChangeLayout(string newLayout)
    {
        // The old tag is disabled before the new one is enabled, so when both names are equal the
        // set ends up enabled.
        ReInput.players.Players[0].controllers.maps.layoutManager.ruleSets.Find(ruleset => ruleset.tag == currentRewiredLayout).enabled = false;

        ReInput.players.Players[0].controllers.maps.layoutManager.ruleSets.Find(ruleset => ruleset.tag == newLayout).enabled = true;

        // Apply makes the toggled rule sets take effect on the player's maps.
        ReInput.players.Players[0].controllers.maps.layoutManager.Apply();

        currentRewiredLayout = newLayout;
    }
}
