using System;
using System.Windows.Forms;

namespace Fenriro.Engine
{
    /// <summary>
    /// The engine exe, started by the manager (argument "OOPSSC"). The engine's work runs in the
    /// Tick handlers of its Windows Forms timers, so the thread runs a message loop until the
    /// engine exits.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Engine engine = new Engine();
            engine.Start();
            Application.Run();
        }
    }
}
