/*
 * Holds shared helper definitions, including an enum of desktop application platforms.
 */
namespace FenvaRen.Core.MainCommon.Utilities {
    public static class Helpers {
        public enum ApplicationTypes {
            DESKTOP_WINDOWS = 1,
            DESKTOP_MACOSX = 2,
        }
    }
}
