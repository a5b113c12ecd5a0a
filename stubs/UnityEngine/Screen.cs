// Stand-in for Unity's engine: Screen, QualitySettings and Handheld, which only hold or log what they are told.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum FullScreenMovieControlMode
    {
        Full,
        Minimal,
        CancelOnInput,
        Hidden
    }

    public enum FullScreenMovieScalingMode
    {
        None,
        AspectFit,
        AspectFill,
        Fill
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, whereas in Unity width and height are read-only and follow the display.
        /// </summary>
        public static int width { get; set; } = 1080;

        public static int height { get; set; } = 1920;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public static class QualitySettings
    {
        public static int level { get; private set; }

        public static void SetQualityLevel(int index)
        {
            level = index;
        }
    }

    public static class Handheld
    {
        public static string lastMoviePath { get; private set; }

        /// <summary>
        /// Plays nothing; it only records and logs the path.
        /// </summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            lastMoviePath = path;
            Debug.Log("Handheld.PlayFullScreenMovie: " + path + " (" + controlMode + ", " + scalingMode + ")");
            return true;
        }
    }
}
