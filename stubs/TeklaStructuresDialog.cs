// Stand-in for the Tekla Structures Open API, namespace Tekla.Structures.Dialog: Tekla's help viewer and
// main window, which do not exist here. Plain stand-ins: the help topic is printed, the window has no handle.
using System;

namespace Tekla.Structures.Dialog
{
    public static class HelpViewer
    {
        public static void DisplayHelpTopic(string topic) => Console.WriteLine("Help topic: " + topic);
    }

    public class MainWindow
    {
        public static MainWindow Frame { get; } = new MainWindow();

        public IntPtr Handle => IntPtr.Zero;
    }
}
