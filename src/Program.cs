/*
 * Runs MainForm's message loop on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace DupliCasa
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
