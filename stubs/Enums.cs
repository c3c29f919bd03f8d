// Stand-in for the suite's shared enums (Common.Interfaces.Enums): only the members VoModule uses.
using System;

namespace Common.Interfaces.Enums
{
    public enum Earside
    {
        Undefined,
        Left,
        Right,
        Both
    }

    public static class EarsideExtensions
    {
        /// <summary>
        /// Position of a single side in per-side arrays: Left 0, Right 1.
        /// </summary>
        public static int Index(this Earside earside)
        {
            switch (earside)
            {
                case Earside.Left:
                    return 0;
                case Earside.Right:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(earside), earside, "Only a single side has an index.");
            }
        }

        public static Earside Opposite(this Earside earside)
        {
            switch (earside)
            {
                case Earside.Left:
                    return Earside.Right;
                case Earside.Right:
                    return Earside.Left;
                default:
                    return earside;
            }
        }

        public static Earside SingleOrDefault(this Earside earside, Earside fallback)
        {
            return earside == Earside.Left || earside == Earside.Right ? earside : fallback;
        }

        /// <summary>
        /// Both, and Undefined, which stands for no choice of side, cover the two sides.
        /// </summary>
        public static bool IsLikeDualSide(this Earside earside)
        {
            return earside == Earside.Both || earside == Earside.Undefined;
        }
    }

    public enum ModuleId
    {
        Vo,
        /// <summary>
        /// The same module as Vo: the module is created under the one name and finds its
        /// sessions under the other.
        /// </summary>
        VoModule = Vo
    }

    public enum TestId
    {
        VideoOtoscopy
    }

    public enum Commands
    {
        VoCapture,
        VoCaptureCam1,
        VoCaptureCam2,
        VoPause,
        VoDelete,
        FlipEars,
        Play,
        PlayStop,
        LoadImage,
        SaveImage,
        SaveSettings,
        ConsoleCopyVisible,
        Paste
    }
}
