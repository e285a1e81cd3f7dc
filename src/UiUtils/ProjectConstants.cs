/*
 * Shared constants; EmptyString names the zero-length string for callers.
 */
namespace UiUtils
{
    public static class ProjectConstants
    {
        public const string EmptyString = "";
    }
}
