using System;
using System.IO;
using Fusion;
using Tekla.Structures.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenraVik.Tests
{
    /// <summary>Plays Tekla: opens a new empty model and starts FenraVik in it with a Host.</summary>
    internal static class TestModel
    {
        public static string PanelSaveFile =>
            Path.Combine(Path.GetDirectoryName(typeof(FenraVikViewModel).Assembly.Location), "panelsave.ini");

        /// <summary>A first run: Tekla started anew, no saved panel settings, a new model folder.</summary>
        public static FenraVikViewModel StartFenraVik()
        {
            ModelHandler.Exit();
            File.Delete(PanelSaveFile);
            OpenNewModel();
            return new FenraVikViewModel { Host = new Host() };
        }

        public static void OpenNewModel() =>
            ModelHandler.Open(Path.Combine(Path.GetTempPath(), "fenravik-" + Guid.NewGuid().ToString("N")));

        public static string ModelPath => new Model().GetInfo().ModelPath;

        /// <summary>What the Host's message dialog shows (the stand-in prints it) while the action runs.</summary>
        public static string ShownMessages(Action action)
        {
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return shown.ToString();
        }
    }
}
