// Stand-in for UnityEngine.ScreenCapture: nothing is rendered, so the screenshot is a black PNG of the screen's size.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int s = System.Math.Max(1, superSize);
            Texture2D t = CaptureScreenshotAsTexture(s);
            // The file is written at once, not at the end of the frame as in Unity.
            try { System.IO.File.WriteAllBytes(filename, t.EncodeToPNG()); }
            catch (System.Exception e) { Debug.LogError("Failed to store screenshot " + filename + ": " + e.Message); }
        }
        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            int s = System.Math.Max(1, superSize);
            Texture2D t = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGB24, false);
            Color[] px = new Color[t.width * t.height];
            for (int i = 0; i < px.Length; i++) px[i] = Color.black;
            t.SetPixels(px);
            return t;
        }
    }
}
