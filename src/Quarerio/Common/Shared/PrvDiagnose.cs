/*
 * Prefixes a message with WARNING or ERROR and writes it as one line to standard output through
 * Console.
 */
using System;
    
namespace Quarerio.Common.Shared
{
    public static class PrvDiagnose
    {
        public static void WriteWarning(string message)
        {
            message = string.Format("WARNING: {0}", message);
            Console.WriteLine(message);
        }

        public static void WriteError(string message)
        {
            message = string.Format("ERROR: {0}", message);
            Console.WriteLine(message);
        }
    }
}
