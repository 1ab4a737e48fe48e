/*
 * The RadialMenuUI that a scene uses: a player's menu actions validate and cancel, and the arrow
 * points along the two menu axes.
 */
using Rewired;
using UnityEngine;

namespace DralaLia
{
    public class PlayerRadialMenuUI : RadialMenuUI
    {
        public int playerId = 0;
        public string validateAction = "MenuValidate";
        public string cancelAction = "MenuCancel";
        public string horizontalAction = "MenuHorizontal";
        public string verticalAction = "MenuVertical";

        /// <summary>
        /// The player is looked up on each use, so a change to playerId takes effect at the next
        /// call.
        /// </summary>
        private Player RewiredPlayer => ReInput.players.GetPlayer(playerId);

        protected override bool IsPushingValidate()
        {
            return RewiredPlayer.GetButtonDown(validateAction);
        }

        protected override bool IsPushingCancel()
        {
            return RewiredPlayer.GetButtonDown(cancelAction);
        }

        protected override bool GetArrowDirection(ref float angleDirection)
        {
            float x = RewiredPlayer.GetAxis(horizontalAction);
            float y = RewiredPlayer.GetAxis(verticalAction);

            // With both axes at exactly zero there is no direction, and angleDirection is left
            // unchanged.
            if (x == 0 && y == 0)
            {
                return false;
            }

            // Degrees counterclockwise from the positive x axis: x=1, y=0 gives 0; x=0, y=1 gives
            // 90; x=0, y=-1 gives -90.
            angleDirection = Mathf.Atan2(y, x) * Mathf.Rad2Deg;
            return true;
        }
    }
}
