// Stand-in for the game's helper library (HG): array helpers.
namespace HG
{
    public static class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, in T value)
        {
            System.Array.Resize(ref array, (array?.Length ?? 0) + 1);
            array[array.Length - 1] = value;
        }
        public static T GetSafe<T>(T[] array, int index, T defaultValue = default) => array != null && index >= 0 && index < array.Length ? array[index] : defaultValue;
    }
}
