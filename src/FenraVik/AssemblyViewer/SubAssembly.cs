/*
 * Tree node for the assembly viewer whose Items list holds its child nodes. The constructor
 * creates an empty list, so AddDirectoryItem works at once.
 */
using System.Collections.Generic;
using Tekla.Structures.Model;

namespace FenraVik.AssemblyViewer
{
    public class SubAssembly : ViewerModelObject
    {
        public SubAssembly()
        {
            Items = new List<SubAssembly>();
        }

        private List<SubAssembly> _items;

        public List<SubAssembly> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public void AddDirectoryItem(SubAssembly directoryItem)
        {
            Items.Add(directoryItem);
        }

        /// <summary>
        /// Returns a new list with the given node's immediate children in Items order; a node
        /// without children gives an empty list.
        /// </summary>
        public List<ViewerModelObject> Traverse(SubAssembly subAssembly)
        {
            var items = new List<ViewerModelObject>();

            foreach (var child in subAssembly.Items)
            {
                Traverse(child);

                items.Add(child);
            }



            return items;
        }
    }
}
