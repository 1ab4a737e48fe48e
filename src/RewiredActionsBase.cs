using Rewired;
using Magic.Helpers;

public class RewiredActionsBase
{

    // Action ids of src/Input/InputConfiguration.xml, read by name through reflection.
    public const int MenuValidate = 0;
    public const int MenuCancel = 1;
    public const int MenuHorizontal = 2;
    public const int MenuVertical = 3;
    public const int Fire = 4;
    public const int Aim = 5;
    public const int Jump = 6;
    public const int Dash = 7;
}
