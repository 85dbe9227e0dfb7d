// Stand-in for the Steamworks API that src/ calls (overlay and gamepad text-input events); no Steam client runs, so nothing fires.
using System;

namespace Steamworks
{
    public enum GamepadTextInputMode
    {
        Normal,
        Password
    }

    public enum GamepadTextInputLineMode
    {
        SingleLine,
        MultipleLines
    }

    public static class SteamFriends
    {
        /// <summary>Never raised: there is no Steam overlay.</summary>
        public static event Action<bool> OnGameOverlayActivated;
    }

    public static class SteamUtils
    {
        /// <summary>Never raised: no gamepad text input is ever shown.</summary>
        public static event Action<bool> OnGamepadTextInputDismissed;

        /// <summary>No Steam big-picture keyboard: answers false (not shown).</summary>
        public static bool ShowGamepadTextInput(GamepadTextInputMode inputMode, GamepadTextInputLineMode lineInputMode, string description, int maxChars, string existingText = "")
        {
            return false;
        }

        public static string GetEnteredGamepadText()
        {
            return string.Empty;
        }
    }
}
