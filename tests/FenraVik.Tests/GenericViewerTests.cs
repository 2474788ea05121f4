/*
 * Checks the generic panel's view model against a new model that holds three beams, a rebar, an
 * assembly and two views. xUnit builds a new instance for each test, so the field initialisers and
 * the constructor rebuild this data every time. The tests drive the panel only through its
 * commands: switch property, search, tick rows followed by SelectionChanged, show all and refresh.
 * They then read the grouped rows, the view filter text, the saved panel file and the attributes
 * written onto newly inserted objects.
 */
using System.Collections;
using System.IO;
using System.Linq;
using FenraVik.GenericViewer;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Xunit;

namespace FenraVik.Tests
{
    public class GenericViewerTests
    {
        /// <summary>
        /// Field initialisers run before the constructor body. StartFenraVik closes any model,
        /// deletes the saved panel settings and opens an empty one, so no test sees data or a saved
        /// property from another.
        /// </summary>
        private readonly FenraVikViewModel _fenraVik = TestModel.StartFenraVik();
        private readonly GenericPanelViewModel _panel;
        private readonly View _view1 = new View { Name = "1" };
        private readonly View _view2 = new View { Name = "2" };

        /// <summary>Three beams, a rebar and an assembly, as the comments say; two views.</summary>
        public GenericViewerTests()
        {
            // Only the panel is kept, and every test reaches it through its commands and
            // properties.
            _panel = _fenraVik.GenericPanelDataContext;
            // Only this beam (12) and the column (3) get a POSITION. That is why the POSITION rows
            // read "3:1 12:1" and the IPE300 beam, the rebar and the assembly make no POSITION
            // row.
            Insert(new Beam { Name = "BEAM", Profile = { ProfileString = "HEA200" }, Material = { MaterialString = "S235" }, Finish = "PAINT", Class = "3" }, 12);
            // The blank finish " " makes no FINISH row, so the FINISH rows hold only GALV and
            // PAINT.
            Insert(new Beam { Name = "COLUMN", Profile = { ProfileString = "HEA200" }, Material = { MaterialString = "S355" }, Finish = " ", Class = "13" }, 3);
            Insert(new Beam { Name = "BEAM", Profile = { ProfileString = "IPE300" }, Material = { MaterialString = "S235" }, Finish = "GALV", Class = "3" }, null);
            // The rebar has no profile or finish. It is counted under Name, Material and Class but
            // not under Profile or Finish. Its Class is set as a number, while the beams' Class is
            // text.
            Insert(new SingleRebar { Name = "REBAR", Material = { MaterialString = "B500" }, Class = 3 }, null);
            // The assembly never appears in the Name rows ("BEAM COLUMN REBAR"), so these
            // properties group only the parts and the rebar.
            Insert(new Assembly { Name = "ASSEMBLY" }, null);
            // Both views are inserted before the tests run because the filters are written onto
            // them.
            _view1.Insert();
            _view2.Insert();
        }

        [Fact]
        public void ChoosingAPropertySavesItAndANewPanelRestoresItOnModelLoad()
        {
            // This second view model is built before the model swap and is not started through
            // StartFenraVik, so it reads the same panelsave.ini that _panel writes.
            var otherPanel = new FenraVikViewModel { Host = new Fusion.Host() }.GenericPanelDataContext;

            // Switching sets the header to the text key, regroups the list (HEA200 and IPE300, so
            // 2 rows) and writes PropertyId into the save file.
            _panel.SwitchPropertyCommand.Execute("Profile");
            Assert.Equal("TXT_PROFILE", _panel.Header);
            Assert.Equal(2, _panel.FilteredParts.Count);
            Assert.Contains("PropertyId=\"Profile\"", File.ReadAllText(TestModel.PanelSaveFile));
            // A blank id leaves the current property in place.
            _panel.SwitchPropertyCommand.Execute(" ");
            Assert.Equal("TXT_PROFILE", _panel.Header);

            // Loading a model makes the other panel restore Profile from the save file. Its list
            // stays empty because the new model has no objects.
            TestModel.OpenNewModel();
            Assert.Equal("TXT_PROFILE", otherPanel.Header);
            Assert.Empty(otherPanel.FilteredParts);

            // Unlike the blank id, the id "Length" puts the panel back on the Position header.
            _panel.SwitchPropertyCommand.Execute("Length");
            Assert.Equal("Position", _panel.Header);
        }

        [Theory]
        [InlineData("POSITION", "3:1 12:1")]
        [InlineData("Name", "BEAM:2 COLUMN:1 REBAR:1")]
        [InlineData("Profile", "HEA200:2 IPE300:1")]
        [InlineData("MATERIAL", "B500:1 S235:2 S355:1")]
        [InlineData("FINISH", "GALV:1 PAINT:1")]
        [InlineData("CLASS", "13:1 3:3")]
        public void RefreshGroupsTheObjectsThatEachPropertyTakes(string propertyId, string rows)
        {
            // Each property groups the same five objects differently. Position sorts by number (3
            // before 12), while Class sorts as text (13 before 3).
            _panel.SwitchPropertyCommand.Execute(propertyId);

            // Each row is written as value:count, for example "BEAM:2" for the two beams named
            // BEAM.
            Assert.Equal(rows, string.Join(" ", _panel.FilteredParts.Select(p => p.DataString + ":" + p.TeklaObjects.Count)));
        }

        [Theory]
        [InlineData("POSITION", "2 3", "3")]
        [InlineData("Name", "EA", "BEAM")]
        [InlineData("Profile", "IPE", "IPE300")]
        [InlineData("MATERIAL", "35", "S235 S355")]
        [InlineData("FINISH", "paint", "")]
        [InlineData("CLASS", "3", "3")]
        [InlineData("Name", " ", "BEAM COLUMN REBAR")]
        public void SearchUsesEachPropertysOwnRule(string propertyId, string search, string rows)
        {
            // The search is set before the property switch, so the search text carries over to the
            // property chosen afterwards.
            _panel.SearchCommand.Execute(search);
            // Position and Class match whole values: "2 3" keeps 3 but not 12, and "3" keeps class
            // 3 but not 13. Name, Profile and Material match part of the value, so "35" keeps S235
            // and S355. The search is case-sensitive, so "paint" keeps nothing, and a blank search
            // keeps every row.
            _panel.SwitchPropertyCommand.Execute(propertyId);

            Assert.Equal(rows, string.Join(" ", _panel.FilteredParts.Select(p => p.DataString)));
        }

        [Theory]
        [InlineData("POSITION", "12", "(Part.POSITION IS_EQUAL 12 BOOLEAN_OR)")]
        [InlineData("Name", "REBAR", "(Part.Name IS_EQUAL \"REBAR\" BOOLEAN_OR ReinforcingBar.Name IS_EQUAL \"REBAR\" BOOLEAN_OR)")]
        [InlineData("Profile", "HEA200", "((Part.Profile IS_EQUAL \"HEA200\") BOOLEAN_AND Object.Type IS_EQUAL PART)")]
        [InlineData("MATERIAL", "B500", "(Part.Material IS_EQUAL \"B500\" BOOLEAN_OR ReinforcingBar.Material IS_EQUAL \"B500\" BOOLEAN_OR)")]
        [InlineData("FINISH", "PAINT", "(Part.Finish IS_EQUAL \"PAINT\" BOOLEAN_OR)")]
        [InlineData("CLASS", "3", "(Part.Class IS_EQUAL 3 BOOLEAN_OR ReinforcingBar.Class IS_EQUAL 3 BOOLEAN_OR)")]
        public void ATickedRowGivesEachPropertysViewFilter(string propertyId, string row, string filter)
        {
            // Position, Finish and Profile filter only Part, and Profile adds an Object.Type
            // IS_EQUAL PART clause. Name, Material and Class also filter ReinforcingBar. Text
            // values are quoted and numbers are not.
            _panel.SwitchPropertyCommand.Execute(propertyId);
            // The filter is expected on the selected view _view1.
            ViewHandler.SelectViews(_view1);

            Tick(row);

            Assert.Equal(filter, _view1.FilterText);
            // With exactly one ticked row there is one value to write, so Apply on new parts
            // becomes available.
            Assert.True(_panel.ApplyOnNewPartsEnabled);
        }

        [Fact]
        public void TickedRowsFilterTheSelectedViewsOrAllViewsAndShowAllResets()
        {
            _panel.SwitchPropertyCommand.Execute("Profile");
            ViewHandler.SelectViews(_view2);

            // The two ticked profiles are OR-ed inside the PART clause. _view1 is not selected, so
            // it keeps no filter. Two ticks leave no single value, so Apply on new parts is off.
            Tick("HEA200", "IPE300");
            Assert.Equal("((Part.Profile IS_EQUAL \"HEA200\" BOOLEAN_OR Part.Profile IS_EQUAL \"IPE300\") BOOLEAN_AND Object.Type IS_EQUAL PART)", _view2.FilterText);
            Assert.Null(_view1.FilterText);
            Assert.False(_panel.ApplyOnNewPartsEnabled);
            // Filtering the view writes no cs_filter.SDF into the model's LOAD folder.
            Assert.False(File.Exists(Path.Combine(TestModel.ModelPath, "LOAD", "cs_filter.SDF")));

            // With ShowInAllViews on, the single tick goes to both views and replaces _view2's
            // earlier HEA200 and IPE300 filter.
            _panel.ShowInAllViews = true;
            Tick("IPE300");
            Assert.Contains("IPE300", _view1.FilterText);
            Assert.DoesNotContain("HEA200", _view2.FilterText);

            // Show all puts the view back on the \!All filter, clears the filter text and every
            // tick, and disables Apply on new parts.
            _panel.ShowAllCommand.Execute(null);
            Assert.Equal("\\!All", _view2.ViewFilter);
            Assert.Null(_view2.FilterText);
            Assert.DoesNotContain(_panel.FilteredParts, p => p.IsSelected);
            Assert.False(_panel.ApplyOnNewPartsEnabled);
        }

        [Theory]
        [InlineData("POSITION", "12", 1)]
        [InlineData("Name", "BEAM", 2)]
        [InlineData("Profile", "HEA200", 1)]
        [InlineData("MATERIAL", "S235", 2)]
        [InlineData("FINISH", "PAINT", 1)]
        [InlineData("CLASS", "13", 2)]
        public void ApplyOnNewPartsWritesTheTickedValueIntoTheTypesThePropertyTakes(string propertyId, string row, int written)
        {
            // The expected writes per property follow the earlier rows. Position, Profile and
            // Finish go onto the new beam only, while Name, Material and Class go onto both the
            // beam and the rebar. For example, Name BEAM gives 2 existing objects plus 2 new ones.
            _panel.SwitchPropertyCommand.Execute(propertyId);
            // Tick returns the ticked row, and its count is taken before any insert.
            var before = Tick(row).TeklaObjects.Count;
            new Beam().Insert(); // the option is still off: left as it is
            _panel.ApplyOnNewParts = true;

            new Beam().Insert();
            new SingleRebar().Insert();

            // The rows are regrouped by a refresh so the new objects are counted.
            _panel.RefreshAllCommand.Execute(null);
            Assert.Equal(before + written, _panel.FilteredParts.Single(p => p.DataString == row).TeklaObjects.Count);
        }

        [Theory]
        [InlineData("A1", "A", "(Part.LOT IS_EQUAL \"\"A1\"\" BOOLEAN_OR ReinforcingBar.LOT IS_EQUAL \"\"A1\"\" BOOLEAN_OR)")]
        [InlineData(7, "7", "(Part.LOT IS_EQUAL 7 BOOLEAN_OR ReinforcingBar.LOT IS_EQUAL 7 BOOLEAN_OR)")]
        [InlineData(2.5, "2", "(Part.LOT IS_EQUAL 2.5 BOOLEAN_OR ReinforcingBar.LOT IS_EQUAL 2.5 BOOLEAN_OR)")]
        public void TheUserAttributePropertyWorksOnTheSavedAttributesValues(object value, string search, string filter)
        {
            // Its Initialize names the WPF dialog, which .NET 10 cannot load: the saved name is set as Initialize sets it.
            var property = new UserAttributeProperty { UserAttributeName = "LOT" };
            // The beam, the rebar and the assembly all get LOT, but only the beam and the rebar
            // make up the single row.
            var beam = new Beam();
            var rebar = new SingleRebar();
            foreach (var modelObject in new ModelObject[] { beam, rebar, new Assembly() })
            {
                SetUserProperty(modelObject, "LOT", value);
                modelObject.Insert();
            }

            var row = Assert.Single(property.GetParts(new Model().GetModelObjectSelector().GetAllObjects()));
            Assert.Equal(2, row.TeklaObjects.Count);
            // Searching by part of the value matches only a text value: "A" finds "A1", but "7"
            // does not match 7 and "2" does not match 2.5.
            Assert.Equal(value is string, property.ContainsValue(row, search));
            row.IsSelected = true;
            // A text value is written inside doubled quotes, as in ""A1"", while numbers go in
            // bare.
            Assert.Equal(filter, property.GetPropertyFilter(new[] { row }.ToList()).ToString());

            var newBeam = new Beam();
            // The ticked row's value is written onto the new beam.
            property.UpdateOnChange(newBeam, row);
            var stored = new Hashtable();
            // The string, integer and double tables are all read into one Hashtable. Assert.Equal
            // on the boxed values then checks that the attribute kept its type, because an int 7
            // does not equal a double 7.0.
            newBeam.GetStringUserProperties(ref stored);
            newBeam.GetIntegerUserProperties(ref stored);
            newBeam.GetDoubleUserProperties(ref stored);
            Assert.Equal(value, stored["LOT"]);
        }

        /// <summary>
        /// Sets each visible row's tick to whether its value is among the given ones, then fires
        /// SelectionChanged so the panel acts on the ticks. The first ticked row is returned, and
        /// First throws if none matched.
        /// </summary>
        private PartData Tick(params string[] rows)
        {
            foreach (var part in _panel.FilteredParts)
                part.IsSelected = rows.Contains(part.DataString);
            _panel.SelectionChangedCommand.Execute(null);
            return _panel.FilteredParts.First(p => p.IsSelected);
        }

        private static void Insert(ModelObject modelObject, int? position)
        {
            // POSITION is set only when a number is given, so passing null leaves the object
            // without one.
            if (position.HasValue)
                modelObject.SetUserProperty("POSITION", position.Value);
            modelObject.Insert();
        }

        private static void SetUserProperty(ModelObject modelObject, string name, object value)
        {
            // The overload is chosen by runtime type. xUnit passes 2.5 as a double, and any value
            // that is neither text nor an int is cast to double.
            if (value is string text)
                modelObject.SetUserProperty(name, text);
            else if (value is int number)
                modelObject.SetUserProperty(name, number);
            else
                modelObject.SetUserProperty(name, (double)value);
        }
    }
}
