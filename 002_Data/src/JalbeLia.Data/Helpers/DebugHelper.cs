/*
 * Provides debug-output entry points that take an exception with optional text, or plain text.
 */
using System;
namespace JalbeLia.Data.Helpers
{
    public static class DebugHelper
    {
        public static void DebugWriteLine(Exception ex, string info = "")
        {
        }

        public static void DebugWriteLine(string info)
        {
        }
    }
}
