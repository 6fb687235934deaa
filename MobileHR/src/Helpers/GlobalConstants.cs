namespace MobileHR.Helpers
{
    public static class GlobalConstants
    {
        // Error text colours (hex) for the light and the dark theme.
        public const string ERROR_TEXT_COLOR = "#FF3B30";
        public const string ERROR_TEXT_COLOR_DARK = "#FF453A";
    }
}
