/*
 * Gives a windowed process a console through kernel32 calls so that Console output has somewhere
 * to go. Redirect first checks whether standard output and standard error already lead to a file
 * or pipe. It then attaches to the parent process's console or creates a new one. Last, it points
 * standard error at the output handle when error was not redirected. ReleaseConsole detaches the
 * process from that console.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace MyShares___C_
{
    internal class GuiRedirect
    {
        // P/Invoke:

        private enum FileType : uint
        {
            Unknown = 0x0000,
            Disk = 0x0001,
            Char = 0x0002,
            Pipe = 0x0003
        }

        private enum StandardHandle : uint
        {
            /// <summary>
            /// -10, -11 and -12 are the Win32 standard input, output and error handle identifiers,
            /// and unchecked reinterprets them as uint.
            /// </summary>
            Input = unchecked((UInt32)(-10)),
            Output = unchecked((UInt32)(-11)),
            Error = unchecked((UInt32)(-12))
        }

        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(Int32 dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(StandardHandle nStdHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetStdHandle(StandardHandle nStdHandle, IntPtr handle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern FileType GetFileType(IntPtr handle);

        // Static Methods:

        private static Boolean IsRedirected(IntPtr handle)
        {
            FileType fileType = GetFileType(handle);

            // Char covers a console, so only disk files and pipes count as redirected.
            return (fileType == FileType.Disk) || (fileType == FileType.Pipe);
        }

        public static void ReleaseConsole()
        {
            FreeConsole();
        }

        public static void Redirect()
        {
            Boolean stdOutRedirected = IsRedirected(GetStdHandle(StandardHandle.Output));
            Boolean stdErrRedirected = IsRedirected(GetStdHandle(StandardHandle.Error));

            if (stdOutRedirected)
            {
                var stdOutWriter = Console.Out;
            }

            if (stdErrRedirected)
            {
                var stdErrWriter = Console.Error;
            }

            // -1 asks for the parent process's console. The call fails when the parent has none,
            // and a new console is then allocated.
            if (!AttachConsole(-1))
            {
                AllocConsole();
            }

            if (!stdErrRedirected)
            {
                SetStdHandle(StandardHandle.Error, GetStdHandle(StandardHandle.Output));
            }
        }
    }

}
