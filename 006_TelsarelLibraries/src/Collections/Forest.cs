using System.Collections.Generic;
using System.Linq;
using Telsarel.Libraries.Collections;

namespace Telsarel.Libraries.Collections
{
    /// <summary>
    /// Holds a set of root tree nodes, each kept at most once as checked by Contains on TreeNode.
    /// </summary>
    public class Forest<T>
    {
        private List<TreeNode<T>> Trees { get; set; }

        public Forest()
        {
            Trees = new List<TreeNode<T>>();
        }

        /// <summary>
        /// Goes through AddTree so null roots throw and duplicates are dropped, as for later
        /// additions.
        /// </summary>
        public Forest(List<TreeNode<T>> trees)
        {
            Trees = new List<TreeNode<T>>();
            foreach (var tree in trees)
            {
                this.AddTree(tree);
            }
        }

        /// <summary>
        /// FindNodes traverses the entire forest, starting at each root tree node and searching depth-first.
        /// </summary>
        /// <param name="searchFunc">A search function for tree nodes.</param>
        /// <returns>A list of nodes that match the search criteria.</returns>
        public List<TreeNode<T>> FindNodes(System.Func<TreeNode<T>, TreeNode<T>> searchFunc, bool includeSelf = false)
        {
            if (searchFunc == null) throw new System.ArgumentNullException(nameof(searchFunc));
            List<TreeNode<T>> foundTrees;
            FindNodesImpl(searchFunc, out foundTrees, includeSelf);
            return foundTrees;
        }

        /// <summary>
        /// Each tree's FindNodes may yield null entries; those are removed, so the result holds
        /// only non-null nodes in tree order.
        /// </summary>
        private void FindNodesImpl(System.Func<TreeNode<T>, TreeNode<T>> searchFunc, out List<TreeNode<T>> foundNodes, bool includeSelf = false)
        {
            foundNodes = new List<TreeNode<T>>();
            foreach (var tree in Trees)
            {
                foundNodes.AddRange(tree.FindNodes(searchFunc, includeSelf));
            }
            foundNodes = foundNodes.Where(n => n != null).ToList();
        }

        /// <summary>
        /// AddTree adds a TreeNode to the collection of Trees.
        /// </summary>
        /// <param name="tree">The tree node to add.</param>
        public void AddTree(TreeNode<T> tree)
        {
            if (tree == null) throw new System.ArgumentNullException(nameof(tree));
            if (Trees.Contains(tree) == false)
                Trees.Add(tree);
        }

        /// <summary>
        /// RemoveTree removes a tree node from the collection of Trees.
        /// </summary>
        /// <param name="tree">The tree to remove from the forest.</param>
        public void RemoveTree(TreeNode<T> tree)
        {
            if (tree == null) throw new System.ArgumentNullException(nameof(tree));
            if (Trees.Contains(tree))
                Trees.Remove(tree);
        }
    }
}
