/*
 * Holds four fixed text sizes, 12, 14, 18 and 22, behind getter-only properties.
 */
namespace ZENREREX.Core.UI
{
    public static class FontSizes
    {
        private static float normal = 18;
        private static float large = 22;
        private static float small = 14;
        private static float smaller = 12;

        /// <summary>
        /// No setters exist, so callers cannot change these values.
        /// </summary>
        public static float Normal { get => normal; }
        public static float Large { get => large; }
        public static float Small { get => small; }
        public static float Smaller { get => smaller; }
    }
}
