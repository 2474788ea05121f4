/*
 * Adds a bindable SelectedObject to the WPF TreeView that mirrors the read-only SelectedItem in
 * both directions. A user's selection reaches SelectedObject through OnSelectedItemChanged. A
 * value written to SelectedObject, for example by a binding, makes OnSelectedObjectChanged search
 * the item containers and select the matching node.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FenraVik.AssemblyViewer
{
    public class EnhancedTreeView : TreeView
    {
        [Bindable(true)]
        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>
        /// Registered with plain PropertyMetadata, so a binding to this property is one-way unless
        /// it is declared TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(EnhancedTreeView), new PropertyMetadata(OnSelectedObjectChanged));

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedObject = e.NewValue;
            base.OnSelectedItemChanged(e);
        }

        private static void OnSelectedObjectChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var tree = (EnhancedTreeView)sender;

            // A user selection already set SelectedObject from SelectedItem, so the values match
            // and returning here skips a second search.
            if (tree.SelectedItem == e.NewValue)
                return;
            SelectValue(tree, e.NewValue);
        }

        /// <summary>
        /// Depth-first search that returns true once it selects itemToSelect's container under
        /// parentContainer. Only nodes whose containers have been generated can be found. A null
        /// child container makes the nested call fail inside its own try and return false, so the
        /// loop moves on to the next sibling.
        /// </summary>
        private static bool SelectValue(ItemsControl parentContainer, object itemToSelect)
        {
            try
            {
                var currentContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(itemToSelect) as TreeViewItem;

                // Found the container for our node in the current TreeView?
                // If so, select it
                if (currentContainer != null)
                {
                    currentContainer.Focus();
                    // Setting this raises OnSelectedItemChanged, which writes SelectedObject; the
                    // callback then returns early because the two values match.
                    currentContainer.IsSelected = true;

                    return true;
                }
                else if (parentContainer.Items.Count > 0)
                {
                    // Couldn't find the node in the current TreeView,
                    // search each sub-tree
                    foreach (var item in parentContainer.Items)
                    {
                        var treeViewItem = parentContainer.ItemContainerGenerator.ContainerFromItem(item) as ItemsControl;

                        if (SelectValue(treeViewItem, itemToSelect))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch(Exception exc) {
                exc.ToString();
                return false;
            }
        }
    }
}
