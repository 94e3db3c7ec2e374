/*
 * Tree navigation helpers for KzTreeNode, built on TraverseAncestors and TraverseTreeAsDepthFirst.
 * They enumerate ancestors, depth-first descendants with optional limits, and siblings, and they
 * build a delimited path string. A depth limit becomes a pruner that returns a TreePruning value
 * for each node, and a null pruner means no limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privozo.Network;
using ZalriTra.KzdLib.Foundation;

namespace ZalriTra.KzdLib.KzTools
{
    public static class NodeExtensions
    {

        [Obsolete] public static IEnumerable<KzTreeNode> EnumerateSelfAndAncesters(this KzTreeNode node){
            return EnumerateSelfAndAncestors(node);
        }

        public static IEnumerable<KzTreeNode> EnumerateSelfAndAncestors(this KzTreeNode node)
        {
            return node.TraverseAncestors(n => n.Parent == null, n => n.Parent);
        }

        public static IEnumerable<KzTreeNode> EnumerateSelfAndDescendants(
            this KzTreeNode node, int? maxDepth = null, int? maxLevel = null)
        {
            var pruner = MakePruner(node, maxDepth, maxLevel);
            return node.TraverseTreeAsDepthFirst(n => n.Nodes, pruner);
        }

        public static IEnumerable<KzTreeNode> EnumerateDescendants(
            this KzTreeNode node, int? maxDepth = null, int? maxLevel = null)
        {
            var pruner = MakePruner(node, maxDepth, maxLevel);
            // The same walk as EnumerateSelfAndDescendants, with Skip(1) dropping the start node.
            return node.TraverseTreeAsDepthFirst(n => n.Nodes, pruner).Skip(1);
        }

        public static IEnumerable<KzTreeNode> EnumerateDescendants(this KzTreeNode node, Func<KzTreeNode, bool> canEnter)
        {
            if (canEnter == null)
                throw new ArgumentNullException("canEnter");

            // The start node is always entered even if canEnter rejects it.
            var pruner = new Func<KzTreeNode, TreePruning>(
                n => (n == node || canEnter(n))? TreePruning.NO_PRUNE : TreePruning.NO_ENTER);
            return node.TraverseTreeAsDepthFirst(n => n.Nodes, pruner).Skip(1);
        }

        private static Func<KzTreeNode, TreePruning> MakePruner(KzTreeNode node, int? maxDepth, int? maxLevel)
        {
            if (maxDepth.HasValue && maxLevel.HasValue)
                throw new ArgumentException("Only one of maxDepth or maxLevel should be given.");

            // maxDepth counts from the start node's Level, e.g. Level 2 with maxDepth 1 gives
            // limit 3, while maxLevel is an absolute limit.
            if (maxDepth.HasValue)
                return makeDepthPruner(node.Level + maxDepth.Value);
            if (maxLevel.HasValue)
                return makeDepthPruner(maxLevel.Value);

            return null;
        }

        private static Func<KzTreeNode, TreePruning> makeDepthPruner(int maxLevel)
        {
            // Levels below the limit get NO_PRUNE, the limit level gets NO_EXAMINE, and deeper
            // levels get NO_ENTER.
            return node =>
                (node.Level < maxLevel) ? TreePruning.NO_PRUNE :
                (node.Level == maxLevel) ? TreePruning.NO_EXAMINE :
                TreePruning.NO_ENTER;
        }

        public static IEnumerable<KzTreeNode> EnumerateSiblings(this KzTreeNode node)
        {
            // A root has no siblings; otherwise the result is the parent's other children.
            if (node.Parent == null)
                return new KzTreeNode[] { };

            return node.Parent.Nodes.Where(n => n != node);
        }

        public static string GetPathText(
            this KzTreeNode node, string delimiter, Func<KzTreeNode, string> toText, bool includesLeaf = false, bool includesRoot = false)
        {
            // Nodes arrive leaf first. The leaf is skipped unless it is a group node or
            // includesLeaf is set, and TakeWhile drops the root unless includesRoot is set.
            // Reverse then puts the path root first, e.g. Root, A, B with B a plain leaf gives
            // "A".
            var parts = node.EnumerateSelfAndAncestors()
                .Skip(node.IsGroupNode || includesLeaf ? 0 : 1)
                .TakeWhile(n => n.Parent != null || includesRoot)
                .Reverse()
                .Select(toText);

            return string.Join(delimiter, parts);
        }

    }
}
