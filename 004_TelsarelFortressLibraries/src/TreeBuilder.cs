/*
 * Turns flat lists into trees in two steps: a list is copied into a dictionary keyed by id, then
 * that dictionary is handed to TreeNode<T>.BuildTree with a selector for the parent id. Two
 * parallel overload sets do this, one for BusinessEntityNode, keyed by Id with ParentId as parent,
 * and one for (id, parent id) tuples, keyed by Item1 with Item2 as parent. The BuildTreeFrom
 * methods chain both steps, and callers may also run them separately. Each step logs Begin and
 * End, and its finally block logs what was built even when an exception escapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telsarel.Libraries.Collections;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries
{
    public static class TreeBuilder
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fails with ArgumentException on a duplicate id before any tree is built.
        /// </summary>
        public static List<TreeNode<BusinessEntityNode>> BuildTreeFromListOfBusinessEntityNodes(List<BusinessEntityNode> businessEntityNodes)
        {
            return BuildTree(ConvertBusinessEntityListToDictionary(businessEntityNodes));
        }

        public static List<TreeNode<Tuple<int, int>>> BuildTreeFromListOfIdsWithParents(List<Tuple<int, int>> businessEntityIdsWithParents)
        {
            return BuildTree(ConvertBusinessEntityListToDictionary(businessEntityIdsWithParents));
        }

        /// <summary>
        /// Wraps each node in a TreeNode keyed by its Id; a null list throws ArgumentNullException
        /// and a repeated Id throws ArgumentException naming that Id.
        /// </summary>
        public static Dictionary<int, TreeNode<BusinessEntityNode>> ConvertBusinessEntityListToDictionary(List<BusinessEntityNode> businessEntityNodes)
        {
            Logger.Info("Begin");
            Logger.Debug("Parameters: businessEntityNodes={0}", businessEntityNodes);

            if (businessEntityNodes == null)
            {
                throw new ArgumentNullException(nameof(businessEntityNodes));
            }

            Dictionary<int, TreeNode<BusinessEntityNode>> result = new Dictionary<int, TreeNode<BusinessEntityNode>>();

            try
            {
                foreach (BusinessEntityNode be in businessEntityNodes)
                {
                    // Example: ids 5, 7, 5 add 5 and 7, then the second 5 throws "Two records in
                    // the list have the same ID (5)", and the finally block still logs the keys
                    // 5,7.
                    if (!result.ContainsKey(be.Id))
                    {
                        result.Add(be.Id, new TreeNode<BusinessEntityNode>(be));
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Two records in the list have the same ID ({0})", be.Id), nameof(businessEntityNodes));
                    }
                }

                return result;
            }
            finally
            {
                Logger.Debug("Result.Keys: {0}", string.Join<int>(",", result.Keys));
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Same as the node overload, with Item1 as the key and the whole tuple kept as the node's
        /// value; Item2 is not looked at here.
        /// </summary>
        public static Dictionary<int, TreeNode<Tuple<int, int>>> ConvertBusinessEntityListToDictionary(List<Tuple<int, int>> businessEntityIdsWithParents)
        {
            Logger.Info("Begin");
            Logger.Debug("Parameters: businessEntityIdsWithParents={0}", businessEntityIdsWithParents);

            if (businessEntityIdsWithParents == null)
            {
                throw new ArgumentNullException(nameof(businessEntityIdsWithParents));
            }

            Dictionary<int, TreeNode<Tuple<int, int>>> result = new Dictionary<int, TreeNode<Tuple<int, int>>>();

            try
            {
                foreach (var be in businessEntityIdsWithParents)
                {
                    if (!result.ContainsKey(be.Item1))
                    {
                        result.Add(be.Item1, new TreeNode<Tuple<int, int>>(be));
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Two records in the list have the same ID ({0})", be.Item1), nameof(businessEntityIdsWithParents));
                    }
                }

                return result;
            }
            finally
            {
                Logger.Debug("Result.Keys: {0}", string.Join<int>(",", result.Keys));
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Passes ParentId as the parent selector; how nodes are linked and which ones land in the
        /// result list is decided by TreeNode.BuildTree.
        /// </summary>
        public static List<TreeNode<BusinessEntityNode>> BuildTree(Dictionary<int, TreeNode<BusinessEntityNode>> businessEntityNodes)
        {
            Logger.Info("Begin");
            Logger.Debug("Parameters: businessEntityNodes.Keys={0}", string.Join<int>(",", businessEntityNodes.Keys));

            if (businessEntityNodes == null)
            {
                throw new ArgumentNullException(nameof(businessEntityNodes));
            }

            List<TreeNode<BusinessEntityNode>> result = new List<TreeNode<BusinessEntityNode>>();

            try
            {
                // Because result is passed as out, it keeps the empty list if BuildTree throws
                // before assigning it, so the finally block can still read result.Count.
                TreeNode<BusinessEntityNode>.BuildTree(businessEntityNodes, be => be.ParentId, out result);

                return result;
            }
            finally
            {
                Logger.Debug("Result: result.Count={0}", result.Count);
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Tuple version: Item2 is the parent id of each node keyed by Item1.
        /// </summary>
        public static List<TreeNode<Tuple<int, int>>> BuildTree(Dictionary<int, TreeNode<Tuple<int, int>>> tupleNodes)
        {
            Logger.Info("Begin");
            Logger.Debug("Parameters: tupleNodes.Keys={0}", string.Join<int>(",", tupleNodes.Keys));

            if (tupleNodes == null)
            {
                throw new ArgumentNullException(nameof(tupleNodes));
            }

            List<TreeNode<Tuple<int, int>>> result = new List<TreeNode<Tuple<int, int>>>();

            try
            {
                TreeNode<Tuple<int, int>>.BuildTree(tupleNodes, be => be.Item2, out result);

                return result;
            }
            finally
            {
                Logger.Debug("Result: result.Count={0}", result.Count);
                Logger.Info("End");
            }
        }
    }
}
