// A stand-in for the Unity engine: the screen, the display and input, as plain values.
// Input reports no key and no button pressed.

namespace UnityEngine
{
    public enum FullScreenMode { FullScreenWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 800;
        public static bool fullScreen { get; private set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }
    }

    public sealed class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// The native size is fixed at 1920 by 1080 whatever the monitor is, whereas Unity reports
        /// the real display's size.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; }
    }

    public enum KeyCode
    {
        Return = 13, Escape = 27, Space = 32, Alpha1 = 49, Alpha2 = 50, T = 116, Z = 122, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightControl = 305, LeftControl = 306, RightCommand = 309, LeftCommand = 310,
    }

    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static bool anyKeyDown => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
    }
}
