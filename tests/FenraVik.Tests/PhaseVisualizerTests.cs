/*
 * Checks the phase side panel over a new model holding phases 3, 12 and 1, each with a COUNTED
 * comment, plus two views. The constructor refreshes the panel, so each test starts with the
 * phases listed. The tests tick phases and fire SelectionChanged, then read which view received
 * the Assembly.Phase filter. They also cover Show all resets, the phase given to newly inserted
 * objects, and clearing on model close.
 */
using System.Linq;
using FenraVik.PhaseVisualizer;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Xunit;

namespace FenraVik.Tests
{
    public class PhaseVisualizerTests
    {
        private readonly SidePanelViewModel _panel = TestModel.StartFenraVik().PhaseVisualizerDataContext;
        private readonly View _view1 = new View();
        private readonly View _view2 = new View();

        public PhaseVisualizerTests()
        {
            // The phases are inserted out of number order so the refresh has to sort them. COUNTED
            // is shown as PhaseComment1.
            InsertPhase(3, "Roof", "yes");
            InsertPhase(12, "Walls", "no");
            InsertPhase(1, "Base", "");
            _view1.Insert();
            _view2.Insert();
            _panel.RefreshAllCommand.Execute(null);
        }

        [Fact]
        public void RefreshListsThePhasesByNumberWithTheirComment()
        {
            // A phase with an empty comment ends in a space, as "1 Base ".
            Assert.Equal(new[] { "1 Base ", "3 Roof yes", "12 Walls no" },
                _panel.FilteredPhaseCollection.Select(p => p.PhaseNumber + " " + p.PhaseName + " " + p.PhaseComment1));
            Assert.Null(_panel.SelectedPhase);
        }

        [Theory]
        [InlineData("Ro", "3")]
        [InlineData("1 2", "1 12")]
        [InlineData("nothing", "3 12 1")]
        public void SearchListsEachPhaseThatMatchesAWordOnce(string search, string phases)
        {
            // Each word is matched against the phases. "1 2" finds 1 and 12 through "1", and 12
            // again through "2", yet 12 is listed once. A search that matches nothing leaves all
            // three phases, in the order they were inserted.
            _panel.SearchCommand.Execute(search);

            Assert.Equal(phases, string.Join(" ", _panel.FilteredPhaseCollection.Select(p => p.PhaseNumber)));
        }

        [Fact]
        public void TickedPhasesFilterTheFirstTheSelectedTheLastUsedOrAllViews()
        {
            // With no view selected, the filter goes to the first view. A single tick also sets
            // SelectedPhase and enables Apply on new parts.
            Tick(3);
            Assert.Equal("(Assembly.Phase IS_EQUAL \"3\" BOOLEAN_OR)", _view1.FilterText);
            Assert.Equal(3, _panel.SelectedPhase.PhaseNumber);
            Assert.True(_panel.ApplyOnNewPartsEnabled);

            ViewHandler.SelectViews(_view2);
            // Two ticks leave no single SelectedPhase.
            Tick(3, 12);
            Assert.Equal("(Assembly.Phase IS_EQUAL \"3\" BOOLEAN_OR Assembly.Phase IS_EQUAL \"12\" BOOLEAN_OR)", _view2.FilterText);
            Assert.Null(_panel.SelectedPhase);

            // With the selection cleared, the filter goes to the last view used (_view2), so
            // _view1 keeps its phase 3 filter.
            ViewHandler.SelectViews();
            Tick(12);
            Assert.Contains("\"3\"", _view1.FilterText);
            Assert.DoesNotContain("\"3\"", _view2.FilterText);

            // AllViews writes the same filter onto both views.
            _panel.AllViews = true;
            Tick(1);
            Assert.Equal(_view1.FilterText, _view2.FilterText);
            Assert.Contains("\"1\"", _view1.FilterText);
        }

        [Fact]
        public void ShowAllResetsTheSelectedOrAllViewsAndClearsTheTicks()
        {
            ViewHandler.SelectViews(_view1);
            Tick(3);

            _panel.ShowAllCommand.Execute(null);

            // Show all resets the view to defaultFilter, clears the filter text and the ticks, and
            // disables Apply on new parts.
            Assert.Equal("defaultFilter", _view1.ViewFilter);
            Assert.Null(_view1.FilterText);
            Assert.DoesNotContain(_panel.FilteredPhaseCollection, p => p.IsSelected);
            Assert.False(_panel.ApplyOnNewPartsEnabled);

            // With AllViews on, Show all also clears _view2.
            _panel.AllViews = true;
            Tick(3);
            _panel.ShowAllCommand.Execute(null);
            Assert.Null(_view2.FilterText);
        }

        [Fact]
        public void ApplyOnNewPartsPutsAnInsertedObjectInTheTickedPhase()
        {
            Tick(12);
            // This beam is inserted before the option is on, so it gets no phase.
            var before = new Beam();
            before.Insert();
            _panel.ApplyOnNewParts = true;

            var beam = new Beam();
            beam.Insert();

            Assert.False(before.GetPhase(out _));
            Assert.True(beam.GetPhase(out var phase));
            // Phase 12 was ticked, so the new beam lands in phase 12, named Walls.
            Assert.Equal("Walls", phase.PhaseName);
        }

        [Fact]
        public void UnloadingClearsThePhasesAndALoadFailureIsShown()
        {
            Tick(3);

            // Closing the model empties the list and drops the selected phase.
            ModelHandler.Close();
            Assert.Empty(_panel.FilteredPhaseCollection);
            Assert.Null(_panel.SelectedPhase);

            // Refreshing with no model open shows the message. ShownMessages captures it from the
            // console.
            Assert.Contains("No model is open.", TestModel.ShownMessages(() => _panel.RefreshAllCommand.Execute(null)));
        }

        private void Tick(params int[] phases)
        {
            foreach (var phase in _panel.FilteredPhaseCollection)
                phase.IsSelected = phases.Contains(phase.PhaseNumber);
            _panel.SelectionChangedCommand.Execute(null);
        }

        private static void InsertPhase(int number, string name, string counted)
        {
            var phase = new Phase(number) { PhaseName = name };
            phase.SetUserProperty("COUNTED", counted);
            phase.Insert();
        }
    }
}
