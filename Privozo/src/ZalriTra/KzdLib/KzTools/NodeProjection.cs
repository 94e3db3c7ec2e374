/*
 * Describes where a source tree node goes in another tree, and collects the source-to-destination
 * mappings a projection produces. NodeProjection objects come only from the factory methods, each
 * of which sets Mode and only the fields that mode uses. ProjectionResult holds three maps that
 * Merge combines. Its activity-bar keys or values give the overall date span of the source or
 * destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalriTra.KzdLib.Foundation;
using Privozo.Network;

namespace ZalriTra.KzdLib.KzTools
{
    public class NodeProjection
    {
        public ProjectionMode Mode { get; private set; }
        public KzTreeNode ExistingNode { get; private set; }
        public int Index { get; private set; }
        public int Offset { get; private set; }
        /// <summary>
        /// Set only by Batch; other modes leave it null.
        /// </summary>
        public Dictionary<KzTreeNode, NodeProjection> AllPreparations { get; private set; }

        public static NodeProjection Skip()
        {
            return new NodeProjection { Mode = ProjectionMode.Skip };
        }

        public static NodeProjection CreateInto(int index)
        {
            return new NodeProjection { Mode = ProjectionMode.CreateNew, Index = index };
        }

        /// <summary>
        /// Offset defaults to 0; CreateAfter fills the same fields but with CreateNewAfter.
        /// </summary>
        public static NodeProjection CreateBefore(KzTreeNode existingNode, int offset = 0)
        {
            return new NodeProjection { Mode = ProjectionMode.CreateNewBefore, ExistingNode = existingNode, Offset = offset };
        }

        public static NodeProjection CreateAfter(KzTreeNode existingNode, int offset = 0)
        {
            return new NodeProjection { Mode = ProjectionMode.CreateNewAfter, ExistingNode = existingNode, Offset = offset };
        }

        public static NodeProjection CreateIntoLast()
        {
            return CreateInto(-1);
        }

        public static NodeProjection MergeWith(KzTreeNode existingNode)
        {
            return new NodeProjection { Mode = ProjectionMode.Merge, ExistingNode = existingNode };
        }

        public static NodeProjection Batch(Dictionary<KzTreeNode, NodeProjection> allPreparations)
        {
            return new NodeProjection { Mode = ProjectionMode.Batch, AllPreparations = allPreparations };
        }

        /// <summary>
        /// Shows only the mode, not the index, offset or node.
        /// </summary>
        public override string ToString()
        {
            return Mode.ToString();
        }
    }

    /// <summary>
    /// Result of projections.
    /// </summary>
    public class ProjectionResult
    {
        /// <summary>
        /// Mapping between nodes of origin tree and those of destination tree.
        /// </summary>
        public Dictionary<KzTreeNode, KzTreeNode> NodeMap { get; private set; }

        /// <summary>
        /// Mapping between activity bars of origin tree and those of destination tree.
        /// </summary>
        public Dictionary<ActivityBar, ActivityBar> ActivityBarMap { get; private set; }

        /// <summary>
        /// Mapping between constraints of origin tree and those of destination tree.
        /// </summary>
        public Dictionary<Constraint, Constraint> ConstraintMap { get; private set; }

        /// <summary>
        /// Constructor. Each map members are instantiated.
        /// </summary>
        public ProjectionResult()
        {
            // All maps start empty, so Merge and the term methods never meet a null map.
            NodeMap = new Dictionary<KzTreeNode, KzTreeNode>();
            ActivityBarMap = new Dictionary<ActivityBar, ActivityBar>();
            ConstraintMap = new Dictionary<Constraint, Constraint>();
        }

        /// <summary>
        /// Merge mappings from another result.
        /// </summary>
        /// <param name="other">another result</param>
        /// <returns>this object</returns>
        public ProjectionResult Merge(ProjectionResult other)
        {
            // A null other is ignored. On duplicate keys the other result's value wins, and
            // returning this lets merges chain.
            if (other != null)
            {
                foreach (var pair in other.NodeMap) NodeMap[pair.Key] = pair.Value;
                foreach (var pair in other.ActivityBarMap) ActivityBarMap[pair.Key] = pair.Value;
                foreach (var pair in other.ConstraintMap) ConstraintMap[pair.Key] = pair.Value;
            }
            return this;
        }

        public override string ToString()
        {
            return String.Format("node#:{0}, abar#:{1}, constraint#:{2}",
                this.NodeMap.Count,
                this.ActivityBarMap.Count,
                this.ConstraintMap.Count);
        }


        public DateTimeRange? GetSourceTerm()
        {
            // An unseeded Aggregate throws on an empty sequence, so no bars returns null.
            if (ActivityBarMap.Count <= 0)
                return null;

            // Each bar gives a range from S_ES[0] to S_EF[0], and all ranges are folded pairwise
            // with Union.
            return ActivityBarMap.Keys.Select(abar => new DateTimeRange(abar.S_ES[0], abar.S_EF[0]))
                .Aggregate((a, b) => a.Union(b));
        }

        public DateTimeRange? GetDestinationTerm()
        {
            if (ActivityBarMap.Count <= 0)
                return null;

            // Same as GetSourceTerm, but over the destination bars held in the map values.
            return ActivityBarMap.Values.Select(abar => new DateTimeRange(abar.S_ES[0], abar.S_EF[0]))
                .Aggregate((a, b) => a.Union(b));
        }
    }

}
