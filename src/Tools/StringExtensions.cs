/*
 * String helpers. FormatString passes its arguments to string.Format, and FirstCharToUpper
 * upper-cases only the first character, returning null or empty input unchanged.
 */
namespace BrinoLia.Tools
{
    public static class StringExtensions
    {
        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string FirstCharToUpper(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            return char.ToUpper(input[0]) + input.Substring(1);
        }
    }
}
