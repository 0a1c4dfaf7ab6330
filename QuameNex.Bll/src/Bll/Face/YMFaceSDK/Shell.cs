/*
 * Writes timestamped console lines coloured by the text's leading word, and declares the kernel32
 * calls that open and close a console window.
 */
using QuameNex.Common;
using System;
using System.Runtime.InteropServices;

namespace QuameNex.Bll.Face.YMFaceSDK
{
    class Shell
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool AllocConsole();
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool FreeConsole();


        public static void WriteLine(string format, params object[] args)
        {
            // Arguments are formatted first, so the colour check sees the final text.
            WriteLine(string.Format(format, args));
        }

        public static void WriteLine(string output)
        {
            // The colour is not reset afterwards, so it also applies to later console output.
            Console.ForegroundColor = GetConsoleColor(output);
            Console.WriteLine("[{0}]{1}", DateTimeOffset.Now, output);
        }

        private static ConsoleColor GetConsoleColor(string output)
        {
            if (output.StartsWith("警告"))
                return ConsoleColor.Yellow;
            if (output.StartsWith("错误"))
                return ConsoleColor.Red;
            if (output.StartsWith("提示"))
                return ConsoleColor.Green;
            return ConsoleColor.Gray;
        }
    }
}
