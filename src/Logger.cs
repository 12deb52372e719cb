/*
 * Writes a message to the Trace listeners under the given category.
 */
using System;
using System.Diagnostics;

namespace QuadaTor
{
    static class Logger
    {
        public static void Log(string category, string message)
        {
            Trace.WriteLine(message, category);
        }
    }
}
