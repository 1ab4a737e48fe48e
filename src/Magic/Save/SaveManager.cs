using System;

/// <summary>
/// Saves the game, telling listeners when a save begins and when it is done.
/// </summary>
public class SaveManager : SingletonNoEdit<SaveManager>
{
    public event Action OnSaveBegin;
    public event Action OnSaveDone;

    public void Save()
    {
        OnSaveBegin?.Invoke();
        OnSaveDone?.Invoke();
    }
}
