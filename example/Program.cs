// Does Tekla's part and no more: puts a few objects into the stand-in model, creates FenraVikViewModel with
// a Host, opens the model and acts through the three panels' commands, printing what they show.
using System.Collections;
using FenraVik;
using FenraVik.AssemblyViewer;
using Fusion;
using Tekla.Structures.Model;
using View = Tekla.Structures.Model.UI.View;
using ModelObjectSelector = Tekla.Structures.Model.UI.ModelObjectSelector;

// A new GUID-named folder opens as a clean model, and it is opened first because Insert throws
// while no model is open.
var modelPath = Path.Combine(Path.GetTempPath(), "fenravik-example-" + Guid.NewGuid().ToString("N"));
ModelHandler.Open(modelPath);
// The nested initializers set ProfileString and MaterialString on the Profile and Material objects
// the part already holds.
var column = new Beam { Name = "COLUMN", Profile = { ProfileString = "HEA200" }, Material = { MaterialString = "S355" } };
column.SetReportProperty("POSITION", "C1");
column.Insert();
var beam = new Beam { Name = "BEAM", Profile = { ProfileString = "IPE300" }, Material = { MaterialString = "S235" } };
beam.SetReportProperty("POSITION", "B1");
beam.Insert();
var frame = new Assembly { Name = "FRAME" };
// The column is FRAME's main part and the beam its secondary, so both parts report FRAME as their
// assembly.
frame.SetMainPart(column);
frame.Add(beam);
frame.SetReportProperty("POS", "F1");
frame.Insert();
new Phase(1) { PhaseName = "Foundation" }.Insert();
var steel = new Phase(2) { PhaseName = "Steel" };
// Only phase 2 carries the COUNTED user property.
steel.SetUserProperty("COUNTED", "yes");
steel.Insert();
// The view must be in the model, or Modify fails and FilterText keeps its old value.
var view = new View { Name = "3d" };
view.Insert();

// Setting Host runs Initialize, and only the first time a Host is given.
var fenraVik = new FenraVikViewModel { Host = new Host() };
var assemblyViewer = fenraVik.AssemblyviewerDataContext;
var genericPanel = fenraVik.GenericPanelDataContext;
var phaseVisualizer = fenraVik.PhaseVisualizerDataContext;
// Reopening the same folder keeps its objects and raises ModelUnloading, then ModelLoad, to every
// registered listener.
ModelHandler.Open(modelPath);

Console.WriteLine("== Assembly viewer: the beam selected in the model");
// Select raises SelectionChange synchronously, so the assembly viewer has reacted before the tree
// is printed.
new ModelObjectSelector().Select(new ArrayList { beam });
void PrintTree(IEnumerable<ViewerModelObject> items, string indent)
{
    // The foreach casts each item to SubAssembly; an item of another type would throw
    // InvalidCastException.
    foreach (SubAssembly item in items)
    {
        Console.WriteLine($"{indent}{item.Name}  {item.ObjectPos}  {item.HierarchyLevel}");
        PrintTree(item.Items, indent + "  ");
    }
}
PrintTree(assemblyViewer.DirectoryItems, "  ");
Console.WriteLine($"  {assemblyViewer.AssemblyName} / {assemblyViewer.AssemblyPosition} / {assemblyViewer.AssemblyLevel}, assemblies {assemblyViewer.LeftParenthesis}{assemblyViewer.CountAssemblies})");

Console.WriteLine("== Generic viewer: grouped by profile, IPE300 ticked");
genericPanel.SwitchPropertyCommand.Execute("Profile");
Console.WriteLine($"  {genericPanel.Header}: " + string.Join(", ", genericPanel.FilteredParts.Select(p => $"{p.DataString} ({p.TeklaObjects.Count})")));
// First throws InvalidOperationException if no group has the text IPE300.
genericPanel.FilteredParts.First(p => p.DataString == "IPE300").IsSelected = true;
genericPanel.SelectionChangedCommand.Execute(null);
// FilterText is the text of the file named by the view's ViewFilter, read at the view's last
// Modify, or null if no such file was found.
Console.WriteLine($"  view {view.Name} shows: {view.FilterText}");

Console.WriteLine("== Phase visualizer: phase 2 ticked");
phaseVisualizer.RefreshAllCommand.Execute(null);
foreach (var phase in phaseVisualizer.FilteredPhaseCollection)
    Console.WriteLine($"  {phase.PhaseNumber}  {phase.PhaseName}  {phase.PhaseComment1}");
phaseVisualizer.FilteredPhaseCollection.First(p => p.PhaseNumber == 2).IsSelected = true;
phaseVisualizer.SelectionChangedCommand.Execute(null);
Console.WriteLine($"  view {view.Name} shows: {view.FilterText}");
