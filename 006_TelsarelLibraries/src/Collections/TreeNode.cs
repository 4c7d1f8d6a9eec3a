/*
 * Implements a generic tree node that holds a payload, a parent link and a private list of
 * children. AddChild and RemoveChild keep the parent and child links consistent, so a node sits in
 * at most one parent's child list. FindNodes walks descendants depth-first and collects whatever
 * non-null nodes a selector returns. BuildTree links dictionary entries into trees by their parent
 * keys and returns the parentless nodes as roots.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsarel.Libraries.Collections
{
    public class TreeNode<T>
    {
        private readonly T _payload;
        public T Payload => _payload;

        /// <summary>
        /// The list is never handed out directly; GetChildren returns a copy, so only AddChild and
        /// RemoveChild change membership.
        /// </summary>
        private List<TreeNode<T>> Children { get; set; }
        public TreeNode<T> Parent { get; private set; }


        public TreeNode(T data)
        {
            _payload = data;
            Children = new List<TreeNode<T>>();
        }

        /// <summary>
        /// Searches the tree of this node and its children for other nodes.
        /// </summary>
        public List<TreeNode<T>> FindNodes(Func<TreeNode<T>, TreeNode<T>> searchFunc, bool includeSelf = false)
        {
            List<TreeNode<T>> foundNodes;
            // The selector returns the node to collect, or null to skip it, and may return a node
            // other than its argument. Results come in pre-order: each child's result, then that
            // child's subtree. With includeSelf, this node's own result goes first.
            FindNodesImpl(searchFunc, out foundNodes);

            if (includeSelf)
            {
                var foundSelf = searchFunc(this);
                if (foundSelf != null)
                {
                    foundNodes.Insert(0, foundSelf);
                }
            }

            return foundNodes;
        }

        private void FindNodesImpl(Func<TreeNode<T>, TreeNode<T>> searchFunc, out List<TreeNode<T>> foundNodes)
        {
            foundNodes = new List<TreeNode<T>>();
            foreach (var child in Children)
            {
                foundNodes.Add(searchFunc(child));
                // The recursive call leaves includeSelf false, because the child itself was
                // already handled on the line above.
                foundNodes.AddRange(child.FindNodes(searchFunc));
            }

            foundNodes = foundNodes.Where(n => n != null).ToList();
        }

        /// <summary>
        /// Detaching the child first keeps it in only one child list. Adding a node to its current
        /// parent again removes it and then appends it, which moves it to the end of the children.
        /// </summary>
        public void AddChild(TreeNode<T> child)
        {
            // Remove from current parent's children
            if (child.Parent != null)
            {
                child.Parent.RemoveChild(child);
            }

            child.Parent = this;
            Children.Add(child);
        }

        public List<TreeNode<T>> GetChildren()
        {
            // Returns a shallow copy, so changing the returned list does not change the tree,
            // although the nodes in it are shared.
            return Children.GetRange(0, Children.Count);
        }

        public void RemoveChild(TreeNode<T> child)
        {
            if (Children.Contains(child))
            {
                Children.Remove(child);
                child.Parent = null;
            }
        }

        /// <summary>
        /// A node without children counts as its own single leaf, so calling this on a leaf returns
        /// just that node.
        /// </summary>
        public List<TreeNode<T>> GetLeaves()
        {
            var leaves = new List<TreeNode<T>>();
            if (Children == null || Children.Count == 0)
            {
                leaves.Add(this);
            }
            else
            {
                foreach (var node in Children)
                {
                    leaves.AddRange(node.GetLeaves());
                }
            }

            return leaves;
        }

        /// <summary>
        /// Each node is attached to the node stored under its parent key, and nodes whose parent
        /// key is not in the dictionary become roots. For example, {1: A with parent key 0, 2: B
        /// with parent key 1} yields roots [A] and makes B a child of A. The order of roots and
        /// children follows the dictionary's enumeration.
        /// </summary>
        public static void BuildTree(Dictionary<int, TreeNode<T>> treeData, Func<T, int> parentKeyFunc, out List<TreeNode<T>> roots)
        {
            roots = new List<TreeNode<T>>();

            foreach (var child in treeData.Values)
            {
                var parentId = parentKeyFunc(child.Payload);
                if (treeData.ContainsKey(parentId))
                {
                    treeData[parentId].AddChild(child);
                }
                else
                {
                    roots.Add(child);
                }
            }
        }
    }
}
