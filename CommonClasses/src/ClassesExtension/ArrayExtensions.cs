/*
 * Reads an array element without range errors: an index below zero or at or past the end returns
 * the caller's fallback, or the type's default value when no fallback is given.
 */
namespace CommonClasses.ClassesExtension
{
    public static class ArrayExtensions
    {
        public static T GetValueOrDefault<T>(this T[] arr, int index, T defaultValue)
        {
            if (index >= 0 && arr.Length > index)
                return arr[index];

            return defaultValue;
        }

        public static T GetValueOrDefault<T>(this T[] arr, int index)
        {
            if (index >= 0 && arr.Length > index)
                return arr[index];

            return default;
        }
    }
}
