/*
 * The key binding row that KeyBindingsInfosData lists: one input action, by its id.
 */
namespace DralaLia
{
    [System.Serializable]
    public class ActionKeyBindingElementInfo : KeyBindingsInfosData.KeyBindingElementInfo
    {
        public int actionId;

        public override int ActionID => actionId;
    }
}
