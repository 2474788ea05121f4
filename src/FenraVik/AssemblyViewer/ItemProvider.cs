/*
 * Builds, from one Tekla assembly, a tree of SubAssembly nodes for the viewer. A Root node holds
 * the starting assembly, expanded and selected, and sub-assemblies and parts hang below it. The
 * constructor builds the whole tree, and the two properties only read it. ProvideDirectoryItems
 * recurses through GetSubAssemblies and gives each node its main part, then its secondaries, then
 * its own sub-assemblies. At the top level the order is reversed: sub-assemblies come first and
 * the parts follow.
 */
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Model;

namespace FenraVik.AssemblyViewer
{
    public class ItemProvider
    {
        private readonly SubAssembly _rootDirectoryItem;

        public ItemProvider(Assembly assembly)
        {
            _rootDirectoryItem = new SubAssembly()
            {
                Name = "Root"
            };

            // super assembly

            int hierarchyLevel = -1;
            // Starts at -1 and stays there unless the call writes a value; objectPos likewise
            // stays empty.
            assembly.GetReportProperty("HIERARCHY_LEVEL", ref hierarchyLevel);

            string objectPos = "";
            assembly.GetReportProperty("POS", ref objectPos);

            var directoryItem = new SubAssembly() {
                Name = assembly.Name,
                Assembly = assembly,
                HierarchyLevel = hierarchyLevel,
                ObjectPos = objectPos,
                IsExpanded = true,
                IsSelected = true
            };

            // sub assemblies

            ProvideDirectoryItems(directoryItem, assembly);

            // parts

            var mainPart = assembly.GetMainPart() as Part;
            string mainPosition = "";
            mainPart.GetReportProperty("POSITION", ref mainPosition);
            // Part nodes carry the part's POSITION report value and a fixed HierarchyLevel, 66 for
            // the main part and 99 for each secondary, in place of a report value.
            directoryItem.AddDirectoryItem(
                new SubAssembly(){ObjectPos= mainPosition, Part = mainPart, HierarchyLevel= 66, Name = mainPart.Name });
            
            foreach (Part part in assembly.GetSecondaries())
            {
                string reportPosition = "";
                part.GetReportProperty("POSITION", ref reportPosition);
                directoryItem.AddDirectoryItem(
                    new SubAssembly() {ObjectPos= reportPosition, Part = part, HierarchyLevel = 99, Name = part.Name });
            }


            // Replaces Root's empty list, so the starting assembly becomes Root's only child.
            _rootDirectoryItem.Items = new List<SubAssembly>() { directoryItem };

        }

        public List<ViewerModelObject> DirectoryItems
        {
            get
            {
                // Returns Root's direct children, which is just the starting assembly node; deeper
                // levels are reached through each node's Items.
                return _rootDirectoryItem.Traverse(_rootDirectoryItem);
            }            
        }

        public IEnumerable<SubAssembly> SelectedItems
        {
            // Looks only at Root's direct children, so the result is the starting node while its
            // IsSelected is set, and empty otherwise.
            get { return _rootDirectoryItem.Items.Where(i => i.IsSelected); }
        }

        private void ProvideDirectoryItems(SubAssembly directoryItem, Assembly assembly )
        {

            foreach (Assembly subAssembly in assembly.GetSubAssemblies())
            {
                int hierarchyLevel = -1;
                subAssembly.GetReportProperty("HIERARCHY_LEVEL", ref hierarchyLevel);
                string objectPos="";
                subAssembly.GetReportProperty("POS", ref objectPos);

                var subDirectoryItem = new SubAssembly()
                {
                    Name = subAssembly.Name,
                    Assembly = subAssembly,
                    HierarchyLevel = hierarchyLevel,
                    ObjectPos = objectPos
                };

                var mainPart = subAssembly.GetMainPart() as Part;
                string mainPosition = "";
                mainPart.GetReportProperty("POSITION", ref mainPosition);
                subDirectoryItem.AddDirectoryItem(
                    new SubAssembly() { ObjectPos = mainPosition, Part = mainPart, HierarchyLevel = 66, Name = mainPart.Name });

                foreach (Part part in subAssembly.GetSecondaries())
                {
                    string reportPosition = "";
                    part.GetReportProperty("POSITION", ref reportPosition);
                    subDirectoryItem.AddDirectoryItem(
                    new SubAssembly() { ObjectPos = reportPosition, Part = part, HierarchyLevel = 99, Name = part.Name });
                }

                // The child is attached before the recursion fills it, so its nested
                // sub-assemblies end up after its parts in its Items.
                directoryItem.AddDirectoryItem(subDirectoryItem);

                ProvideDirectoryItems(subDirectoryItem, subAssembly);
            }


        }

    }
}
