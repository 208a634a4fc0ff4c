/*
 * Starts the program by reconnecting the saved shares without showing any window.
 */
using System;

namespace MyShares___C_
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            MyShares.TryConnectNoUI();
        }
    }
}
