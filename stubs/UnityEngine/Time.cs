// Stand-in for Unity's engine: simulated time, a fixed 1/30 s per frame.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameSeconds = 1f / 30f;
        private static float s_timeScale = 1f;
        private static float s_levelLoadTime;

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        public static float deltaTime
        {
            get { return FrameSeconds * s_timeScale; }
        }

        public static float unscaledDeltaTime
        {
            get { return FrameSeconds; }
        }

        /// <summary>
        /// Equal to deltaTime, whereas Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime
        {
            get { return deltaTime; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        /// <summary>
        /// Advances only with simulated frames, like unscaledTime, whereas Unity's
        /// realtimeSinceStartup follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return unscaledTime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return time - s_levelLoadTime; }
        }

        public static int frameCount
        {
            get { return Engine.frameCount; }
        }

        internal static void Advance()
        {
            time += deltaTime;
            unscaledTime += FrameSeconds;
        }

        internal static void SceneLoaded()
        {
            s_levelLoadTime = time;
        }

        internal static void Reset()
        {
            time = 0f;
            unscaledTime = 0f;
            s_levelLoadTime = 0f;
            s_timeScale = 1f;
        }
    }
}
