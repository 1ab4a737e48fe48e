/*
 * The LongPressValidationUI that a scene uses: the button is a player's input action.
 */
using Rewired;

public class PlayerLongPressValidationUI : LongPressValidationUI
{
    public int playerId = 0;
    public string validateAction = "MenuValidate";

    public override bool IsButtonPressed()
    {
        return ReInput.isReady && ReInput.players.GetPlayer(playerId).GetButton(validateAction);
    }
}
