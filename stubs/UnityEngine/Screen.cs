// Stand-in for UnityEngine.Screen, Cursor, CursorLockMode and Resolution: a virtual 1280x720 display the host can resize.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public sealed class Screen
    {
        static int w = 1280, h = 720;
        public static int width => w;
        public static int height => h;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = -2;
        public static Rect safeArea => new Rect(0f, 0f, w, h);
        public static Resolution currentResolution => new Resolution { width = w, height = h, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        /// Also the host's way to set the screen size.
        public static void SetResolution(int width, int height, bool fullscreen) { w = width; h = height; fullScreen = fullscreen; }
        /// <summary>
        /// The preferred refresh rate is ignored, and currentResolution reports 60 Hz whatever is
        /// asked.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public sealed class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
