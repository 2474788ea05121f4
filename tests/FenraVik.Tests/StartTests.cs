/*
 * Starts FenraVik once and checks all three panels together. It covers their first values, that
 * the assembly viewer follows the model's selection, and that the generic and phase panels fill on
 * refresh. It then opens another model and checks that the two lists empty while the assembly
 * viewer follows the new model's selection.
 */
using System.Collections;
using Tekla.Structures.Model;
using Xunit;
using ModelObjectSelector = Tekla.Structures.Model.UI.ModelObjectSelector;

namespace FenraVik.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheThreePanelsComeUpInitialisedAndHearTheModel()
        {
            var fenraVik = TestModel.StartFenraVik();
            var assemblyViewer = fenraVik.AssemblyviewerDataContext;
            var genericPanel = fenraVik.GenericPanelDataContext;
            var phaseVisualizer = fenraVik.PhaseVisualizerDataContext;
            // Before any model data exists, the assembly viewer shows the text key and the generic
            // panel starts on Position.
            Assert.Equal("STR_ASSEMBLY_NAME", assemblyViewer.AssemblyName);
            Assert.Equal("Position", genericPanel.Header);
            Assert.NotNull(genericPanel.SelectionChangedCommand);
            Assert.NotNull(phaseVisualizer.SelectionChangedCommand);

            var beam = new Beam();
            beam.SetUserProperty("POSITION", 7);
            beam.Insert();
            var assembly = new Assembly { Name = "A1" };
            // The beam is the assembly's main part, so selecting the beam makes the assembly
            // viewer list A1.
            assembly.SetMainPart(beam);
            assembly.Insert();
            new Phase { PhaseNumber = 1, PhaseName = "Phase 1" }.Insert();
            new ModelObjectSelector().Select(new ArrayList { beam });
            Assert.Equal("A1", Assert.Single(assemblyViewer.DirectoryItems).Name);

            // The generic panel is still on Position, so the one row is the beam's 7.
            genericPanel.RefreshAllCommand.Execute(null);
            Assert.Equal("7", Assert.Single(genericPanel.FilteredParts).DataString);
            phaseVisualizer.RefreshAllCommand.Execute(null);
            Assert.Single(phaseVisualizer.FilteredPhaseCollection);

            // Another model opened: the generic panel clears its list, the phase panel its phases, and the
            // assembly viewer hears the new model's selection.
            TestModel.OpenNewModel();
            Assert.Empty(genericPanel.FilteredParts);
            Assert.Empty(phaseVisualizer.FilteredPhaseCollection);
            // The assembly viewer lists only B1, so nothing from the first model is carried over.
            var column = new Beam();
            column.Insert();
            var frame = new Assembly { Name = "B1" };
            frame.SetMainPart(column);
            frame.Insert();
            new ModelObjectSelector().Select(new ArrayList { column });
            Assert.Equal("B1", Assert.Single(assemblyViewer.DirectoryItems).Name);
        }
    }
}
