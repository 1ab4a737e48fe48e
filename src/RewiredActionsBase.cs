using Rewired;
using Magic.Helpers;

public class RewiredActionsBase
{

}
