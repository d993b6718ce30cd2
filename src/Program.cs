using System;
using System.Windows.Forms;

namespace TaldeRio
{
    static class Program
    {
        //  程序入口: runs the main window, plug-in 0
        [STAThread]
        static void Main()
        {
            Application.Run(new MainFrame());
        }
    }
}
