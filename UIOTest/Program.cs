/*
 * Starts the UIO test tool's window.
 */
using System;
using System.Windows.Forms;

namespace UIOTest
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
