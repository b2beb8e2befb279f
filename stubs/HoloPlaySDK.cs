// Stand-in for the holographic display's buttons (a device): they are read from the keys
// Alpha1..Alpha4 (ONE..FOUR) and Home.
using UnityEngine;

namespace HoloPlaySDK
{
    public enum HP_Button
    {
        ONE, TWO, THREE, FOUR, HOME
    }

    public static class HoloPlayButton
    {
        public static bool GetButtonDown(HP_Button button)
        {
            return Input.GetKeyDown(button == HP_Button.HOME ? KeyCode.Home : KeyCode.Alpha1 + (int)button);
        }
    }
}
