/*
 * Drives the animators of an on-screen arcade cabinet from live input every frame. The four face
 * buttons follow the input controller's four arcade button checks. The stick or the d-pad follows
 * the minigame move vector.
 */
using Rewired;
using UnityEngine;

namespace Minigames
{
    public class ArcadeCabinetButtons : MonoBehaviour
    {
        public Animator aButton;

        public Animator bButton;

        public Animator xButton;

        public Animator yButton;

        public bool useJoyStick;

        public Animator joyStick;

        public Animator dPadUpButton;

        public Animator dPadDownButton;

        public Animator dPadLeftButton;

        public Animator dPadRightButton;

        private void Update()
        {
            // While the game runs slower than normal speed, this returns early and the animators
            // keep the state they last had.
            if (ServiceSingleton<GameManager>.I().desiredTimeScale < 1f)
            {
                return;
            }

            InputController.GetInputObjects(out var inputController, out var player);
            bool aPressed = inputController.Arcade1Btn(player);
            bool bPressed = inputController.Arcade2Btn(player);
            bool xPressed = inputController.Arcade3Btn(player);
            bool yPressed = inputController.Arcade4Btn(player);
            aButton.SetBool("Pressed", aPressed);
            bButton.SetBool("Pressed", bPressed);
            xButton.SetBool("Pressed", xPressed);
            yButton.SetBool("Pressed", yPressed);
            Vector2 miniGameMoveInput = MiniGameManager.GetMiniGameMoveInput();
            // Only one of the two direction displays is driven, and useJoyStick picks which one.
            if (useJoyStick)
            {
                joyStick.SetFloat("X", miniGameMoveInput.x);
                joyStick.SetFloat("Y", miniGameMoveInput.y);
                return;
            }
            // Each direction lights from the sign of one axis, so a move of (-0.4, 0.7) presses
            // left and up together.
            dPadUpButton.SetBool("Pressed", miniGameMoveInput.y > 0f);
            dPadDownButton.SetBool("Pressed", miniGameMoveInput.y < 0f);
            dPadLeftButton.SetBool("Pressed", miniGameMoveInput.x < 0f);
            dPadRightButton.SetBool("Pressed", miniGameMoveInput.x > 0f);
        }
    }
}
