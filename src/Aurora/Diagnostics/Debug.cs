/*
 * Passes error messages straight through to Unity's own error log.
 */
namespace Aurora.Diagnostics
{
    public static class Debug
    {
        public static void LogError(string message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
