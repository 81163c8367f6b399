using System;
using System.IO;
using System.Windows;
using Plugin_ASLBreathEffort;

namespace Example {
    /// <summary>
    /// Example host: does the host program's part and no more. The plug-in runs as in its host
    /// environment and saves each new profile to breath\current.in in the working directory.
    /// </summary>
    public static class Program {
        [STAThread]
        public static void Main() {
            Directory.CreateDirectory("breath");
            Window window = new Window { Title = "Breath effort", Content = new BreathEffort(true) };
            new Application().Run(window);
        }
    }
}
