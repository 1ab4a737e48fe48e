/*
 * Extends the device-dependent text replacement. After the base class swaps in input glyphs, it
 * can expand <kw=name> tags into styled, localized keyword titles. Keywords that have a tooltip
 * are handed to a KeywordsManagerUI, whose panels are reset first so the tooltips follow only the
 * current text.
 */
using Magic.Helpers;
using DralaLia;
using Rewired;
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class ChangeInputAndKeywordInText : ChangeImgInTextDependingOnDevice
{
	public override System.Type InputActionType 
	{
		get 
		{
			return typeof(RewiredActionsBase);
		}
	}

	public bool checkKeyword = false;
	public KeywordsManagerUI keywordsUI = null;
	public bool reinitKeywordPanel = true;

	/// <summary>
	/// Group 1 is the whole tag and group 2 the name, e.g. "&lt;kw=Fire&gt;" gives
	/// "&lt;kw=Fire&gt;" and "Fire".
	/// </summary>
	static Regex keywordRegex = new Regex(@"(<kw=([^>]+)>)");

	public override string ReplaceInput(string toConvert, Type inputActionClassType, Player player)
	{
		if (string.IsNullOrEmpty(toConvert))
		{
			return text.text;
		}

		string toReBiuld = base.ReplaceInput(toConvert, inputActionClassType, player);

		if (checkKeyword)
		{
			if (keywordsUI && reinitKeywordPanel)
			{
				keywordsUI.ReinitPanels();
			}

			var matches	= keywordRegex.Matches (toReBiuld);

			for (int i = 0; i < matches.Count; i++)
			{
				// Lookup ignores case, so "<kw=fire>" also finds "Fire".
				KeywordsList.KeywordInfo key = KeywordsList.Instance.GetKeywordInfo (matches [i].Groups [2].Value);

				if (key == null)
				{
					// Unknown names stay visible as a marker in the text instead of vanishing.
					toReBiuld = toReBiuld.Replace (matches [i].Groups [1].Value, "<INVALID KEYWORD : "+matches [i].Groups [2].Value+">");
				}
				else
				{
					string prefix = "";
					string sufix = "";

					if (key.useNoBreakSpace)
					{
						prefix += "<nobr>";
					}

					if (key.useSpecialTextColor)
					{
						prefix += "<color=#" + ColorUtility.ToHtmlStringRGB (key.textColor) + ">";
						// Closing tags are prepended so they nest in reverse, e.g. color then bold
						// yields "<color=#..><b>term</b></color>".
						sufix = "</color>" + sufix;
					}

					if (key.useBold)
					{
						prefix +="<b>";
						sufix = "</b>" + sufix;
					}

					if (key.useIcon)
					{
						string colorStr = key.useIconColor ? "color=#" + ColorUtility.ToHtmlStringRGB(key.iconColor) : "";
						sufix += " <sprite name=\""+key.iconName+"\" "+colorStr+">";
					}

					if (key.useNoBreakSpace)
					{
						sufix += "</nobr>";
					}

					string term = I2.Loc.LocalizationManager.GetTermTranslation(key.keywordTitleTerm);

					// Replace swaps every copy of the tag at once, so a repeated tag finds nothing
					// left on its later matches.
					toReBiuld = toReBiuld.Replace (matches [i].Groups [1].Value, prefix + term + sufix);

					if (key.hasTooltip)
					{
						if (keywordsUI)
						{
							keywordsUI.AddInfo(key);
						}
					}
				}
			}
		}

		return toReBiuld;
	}
}
