/*
 * Tests the assembly viewer panel against a small numbered model: the constructor builds top
 * assembly A1 (main M1, secondary S1) holding sub-assembly B1 (main M2), and each test selects
 * model objects through the UI selector and reads back the viewer's tree, labels and count. xUnit
 * makes a new instance of the class for each test, so every test gets its own viewer and its own
 * beams. Field initializers run in declaration order, so StartFenraVik runs before any beam is
 * inserted, and Insert throws while no model is open. SelectionChange is raised synchronously, so
 * the asserts read the viewer right after Select returns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FenraVik.AssemblyViewer;
using Tekla.Structures.Model;
using Xunit;
using ModelObjectSelector = Tekla.Structures.Model.UI.ModelObjectSelector;

namespace FenraVik.Tests
{
    public class AssemblyViewerTests
    {
        private readonly AssemblyViewerViewModel _viewer = TestModel.StartFenraVik().AssemblyviewerDataContext;
        private readonly Beam _main = NumberedBeam("M1", "P1");
        private readonly Beam _secondary = NumberedBeam("S1", "P2");
        private readonly Beam _subMain = NumberedBeam("M2", "P3");

        /// <summary>Top assembly A1 (main M1, secondary S1) holding sub-assembly B1 (main M2).</summary>
        public AssemblyViewerTests()
        {
            // B1 is inserted before top.Add sets its parent; its HIERARCHY_LEVEL is counted from
            // the parent chain when read, so B1 reports 1 and A1 reports 0.
            var top = NumberedAssembly("A1", _main);
            top.Add(_secondary);
            top.Add(NumberedAssembly("B1", _subMain));
        }

        [Fact]
        public void SelectingAPartBuildsTheTreeOfItsAssembly()
        {
            Select(_main);

            var top = (SubAssembly)Assert.Single(_viewer.DirectoryItems);
            // One tuple compare checks all five node values at once.
            Assert.Equal(("A1", "A1-POS", 0, true, true), (top.Name, top.ObjectPos, top.HierarchyLevel, top.IsExpanded, top.IsSelected));
            Assert.Same(top, _viewer.SelectedItem);
            // Localization.GetText returns its key unchanged, so the label reads as the key
            // itself.
            Assert.Equal("STR_ASSEMBLY_NAME", _viewer.AssemblyName);
            // The expected order puts the sub-assembly before the main part and the secondary
            // part.
            Assert.Equal(new[] { "B1 B1-POS 1", "M1 P1 66", "S1 P2 99" }, Describe(top.Items));
            Assert.Equal(new[] { "M2 P3 66" }, Describe(top.Items[0].Items));
        }

        [Fact]
        public void APartOfASubAssemblyShowsTheSubAssemblyWithNoErrorDialog()
        {
            // The selection runs inside ShownMessages, and the result must be empty: selecting the
            // part of a sub-assembly may raise no message dialog.
            var shown = TestModel.ShownMessages(() => Select(_subMain));

            Assert.Equal("B1", Assert.Single(_viewer.DirectoryItems).Name);
            Assert.Empty(shown);
        }

        [Fact]
        public void TwoSelectedObjectsLeaveTheTreeAsItWas()
        {
            Select(_main);
            var tree = _viewer.DirectoryItems;

            Select(_main, _secondary);

            // Assert.Same checks the reference, so a rebuilt tree with equal content would still
            // fail.
            Assert.Same(tree, _viewer.DirectoryItems);
        }

        [Fact]
        public void ChoosingANodeSelectsItsObjectInTheModel()
        {
            Select(_main);

            _viewer.SelectedItem = ((SubAssembly)_viewer.DirectoryItems[0]).Items.Single(i => i.Part == _secondary);

            // The selector is read back through the UI selector; its enumerator starts before the
            // first item, so MoveNext must come before Current.
            var selected = new ModelObjectSelector().GetSelectedObjects();
            Assert.True(selected.MoveNext());
            Assert.Same(_secondary, selected.Current);
            Assert.Equal("STR_PART_INFO_NAME", _viewer.AssemblyName);
        }

        [Fact]
        public void TheCountIsForTheCurrentSelectionAndIsAnnounced()
        {
            var announced = new List<int>();
            // The handler records the count at each CountAssemblies notice, so the last entry is
            // the value last announced.
            _viewer.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(AssemblyViewerViewModel.CountAssemblies))
                    announced.Add(_viewer.CountAssemblies);
            };

            Select(_subMain);
            Assert.Equal(2, _viewer.CountAssemblies);
            Select(_main);
            Assert.Equal(1, _viewer.CountAssemblies);
            // The last announced value must equal the current count, so a notice raised before the
            // count changed would fail.
            Assert.Equal(1, announced.Last());
        }

        private static Beam NumberedBeam(string name, string position)
        {
            var beam = new Beam { Name = name };
            // POSITION is set before Insert and is what the node shows as ObjectPos, for example
            // M1 reads P1.
            beam.SetReportProperty("POSITION", position);
            beam.Insert();
            return beam;
        }

        private static Assembly NumberedAssembly(string name, Part mainPart)
        {
            var assembly = new Assembly { Name = name };
            assembly.SetMainPart(mainPart);
            // POS becomes name plus -POS, so A1's node shows A1-POS.
            assembly.SetReportProperty("POS", name + "-POS");
            assembly.Insert();
            return assembly;
        }

        /// <summary>
        /// Only objects already in the model are kept in the selection.
        /// </summary>
        private static void Select(params ModelObject[] objects) =>
            new ModelObjectSelector().Select(new ArrayList(objects));

        private static IEnumerable<string> Describe(IEnumerable<SubAssembly> items) =>
            items.Select(i => i.Name + " " + i.ObjectPos + " " + i.HierarchyLevel);
    }
}
