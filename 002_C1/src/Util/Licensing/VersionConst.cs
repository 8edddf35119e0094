/*
 * Keeps the extension's version as one full string and as a major.minor part joined with a build
 * part.
 */
namespace C1.Util.Licensing
{
    internal static class VersionConst
    {
        internal const string VersionStr = "6.0.20233.643";
        private const string _majorMinor = "6.0";
        private const string _build = ".20233.643";

        internal const string VerString = _majorMinor + _build;
    }
}
