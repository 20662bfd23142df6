// Stand-in for the outside Sysato.AspNetCore.Utility namespace: taking an input value or falling back.
using System.Globalization;

namespace Sysato.AspNetCore.Utility
{
    /// <summary>
    /// The input, or the fallback where the input is null or an empty string; a string input is
    /// converted to the fallback's type.
    /// </summary>
    public static class InputUtility
    {
        public static T GetInputValue<T>(this T input, T fallback)
        {
            return input is null || input is string { Length: 0 } ? fallback : input;
        }

        public static T GetInputValue<T>(this T? input, T fallback) where T : struct
        {
            return input ?? fallback;
        }

        public static T? GetInputValue<T>(this T? input, T? fallback) where T : struct
        {
            return input ?? fallback;
        }

        public static T GetInputValue<T>(this string input, T fallback)
        {
            if (string.IsNullOrEmpty(input))
            {
                return fallback;
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(input, type, CultureInfo.InvariantCulture);
        }
    }
}
