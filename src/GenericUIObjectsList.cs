/*
 * Singleton asset holding UI prefab references: a name-keyed dictionary read by the static
 * GetAsset, and two direct prefab fields. It also holds virtual hooks for progress bars, a
 * challenge event and an input listener, which here return null or do nothing and are left to
 * subclasses.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections.Generic;
using UnityEngine;

public class GenericUIObjectsList : SingletonSerializedScriptableObject<GenericUIObjectsList>
{
	public Dictionary<string, MagicAsset> assets = new Dictionary<string, MagicAsset>();

	public MagicAsset pickablePrefab;
	public MagicAsset confirmWindowsPrefab;


	/// <summary>
	/// Returns null for an absent name; a null name makes the dictionary lookup throw.
	/// </summary>
	public static MagicAsset GetAsset(string name)
	{
		MagicAsset asset = null;

		if(Instance.assets.TryGetValue(name, out asset))
		{
			return asset;
		}

		return null;
	}

	public virtual ProgressBarUI GetProgressBarUI(bool boss)
	{
		return null;
	}

	public virtual void SetProgressBarUI(bool boss, ProgressBarUI bar)
	{

	}

	public virtual void OnEventBasedEndOfGameRunChallengeCompleted(object eventObject)
	{
	}

	public virtual MagicAsset InputListenerUI { get; set; }
}
