// Stand-in for Unity's UnityEngine.Time; the host frame is 1/60 s of unscaled time.
namespace UnityEngine
{
    public partial class Time
    {
        internal const float Frame = 1f / 60f;
        static float dt, udt, t, ut, fixedT, fixedAcc, levelLoad, scale = 1f, fixedDt = 0.02f, maxDt = 1f / 3f;
        static int frames;

        public static float deltaTime => inFixedTimeStep ? fixedDt : dt;
        public static float unscaledDeltaTime => inFixedTimeStep ? fixedDt : udt;
        public static float smoothDeltaTime => deltaTime;
        public static float time => inFixedTimeStep ? fixedT : t;
        public static float unscaledTime => ut;
        /// <summary>
        /// Unlike Unity's wall-clock value, this is the host's unscaled time, which advances by
        /// exactly 1/60 s per frame.
        /// </summary>
        public static float realtimeSinceStartup => ut;
        public static double realtimeSinceStartupAsDouble => ut;
        public static double timeAsDouble => time;
        public static float fixedTime => fixedT;
        public static float fixedUnscaledDeltaTime => fixedDt;
        public static float timeSinceLevelLoad => time - levelLoad;
        public static int frameCount => frames;
        public static bool inFixedTimeStep { get; internal set; }
        /// <summary>
        /// Only stored: BeginFrame ignores it, whereas Unity steps time by 1/captureFramerate when
        /// it is above zero.
        /// </summary>
        public static int captureFramerate { get; set; }

        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }

        public static float fixedDeltaTime
        {
            get => fixedDt;
            set => fixedDt = value;
        }

        public static float maximumDeltaTime
        {
            get => maxDt;
            set => maxDt = value;
        }

        internal static void BeginFrame()
        {
            frames++;
            udt = Frame;
            ut += Frame;
            dt = Mathf.Min(Frame, maxDt) * scale;
            t += dt;
            fixedAcc += dt;
        }

        internal static bool TakeFixedStep()
        {
            if (fixedAcc + 1e-6f < fixedDt)
            {
                return false;
            }
            fixedAcc -= fixedDt;
            fixedT += fixedDt;
            return true;
        }

        internal static void LevelLoaded() => levelLoad = t;

        internal static void Reset()
        {
            dt = udt = t = ut = fixedT = fixedAcc = levelLoad = 0f;
            scale = 1f;
            fixedDt = 0.02f;
            maxDt = 1f / 3f;
            frames = 0;
            inFixedTimeStep = false;
        }
    }
}
