/*
 * Copies a set of source tree nodes, with their activity bars, resource bars and constraints,
 * under a destination parent node, and records each source-to-copy pair in a ProjectionResult.
 * Every step is a replaceable delegate whose getter falls back to a default when unset.
 * PrepareNodeProjection decides for each source whether it merges into an existing child or is
 * inserted as a new one, the node, bar, resource-bar and constraint projectors create the copies,
 * and the matching *Projected callbacks are told of each pair. The public Project checks the tree
 * pair, walks the sources depth-first and gathers their constraints, and only after every node and
 * bar exists does it rebuild the constraints whose two ends were both projected.
 */
using Privozo;
using Privozo.DataType;
using Privozo.Network;
using Privozo.NetworkCommand;
using ZalriTra.KzdLib.Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZalriTra.KzdLib.KzTools
{
    public class KzProjector
    {
        #region KzProjector properties
        public KZCommand SourceKzCommand { get; set; }

        /// <summary>
        /// Every default Create* method creates through this command, so it must be set before
        /// Project runs unless all the creating delegates are replaced.
        /// </summary>
        public KZCommand DestinationKzCommand { get; set; }

        #endregion properties

        #region NodeProjection

        /// <summary>
        /// Called with the destination parent, the current source and the whole source set; a
        /// result whose AllPreparations is set answers for every source at once, and Project caches
        /// it.
        /// </summary>
        private Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> prepareNodeProjection = null; // when not set, default = InsertNewToLastProjection
        public Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> PrepareNodeProjection
        {
            // Assigning null restores the default.
            get { return this.prepareNodeProjection ?? InsertNewToLastProjection; }
            set { this.prepareNodeProjection = value; }
        }

        public NodeProjection InsertNewToLastProjection(KzTreeNode destParentNode, KzTreeNode srcNode, IEnumerable<KzTreeNode> srcNodes)
        {
            return NodeProjection.CreateIntoLast();
        }

        /// <summary>
        /// Pairs each source with a not-yet-used destination child whose matcher key is equal, in
        /// child order, and sends the rest to CreateIntoLast. For children with keys [A, B, A] the
        /// map is {A: [0, 2], B: [1]}. Sources keyed A, A, A, C then merge with children 0 and 2,
        /// and the third A and the C are created at the end. A null key from the matcher, or the
        /// same source appearing twice, makes ToDictionary throw.
        /// </summary>
        public Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> PrepareNodeMergeProjection<T>(Func<KzTreeNode, T> matcher)
        {
            return (destParentNode, srcNode, srcNodes) =>
            {
                Dictionary<T, List<int>> map = destParentNode.Nodes
                    .Select((n, i) => new { Key = matcher(n), Index = i })
                    .ToLookup(o => o.Key, o => o.Index)
                    .ToDictionary(lu => lu.Key, lu => lu.ToList());
                var through = new List<Tuple<KzTreeNode, int, NodeProjection>>();
                foreach (var srcNode_ in srcNodes)
                {
                    var key = matcher(srcNode_);
                    // Taking and removing the first index makes each destination child usable by
                    // at most one source; a source without a remaining match gets the fallback
                    // tuple, whose null projection becomes CreateIntoLast below.
                    var result = map.InvokeIfContainsKey(key, list =>
                    {
                        int index = list[0];
                        list.RemoveAt(0);
                        if (list.Count == 0)
                            map.Remove(key);
                        return Tuple.Create(srcNode_, index, NodeProjection.MergeWith(destParentNode.Nodes[index]));
                    }, Tuple.Create(srcNode_, 0, (NodeProjection)null));
                    through.Add(result);
                }
                return NodeProjection.Batch(through.ToDictionary(
                    res => res.Item1,
                    res => res.Item3 ?? NodeProjection.CreateIntoLast()));
            };
        }

        /// <summary>
        /// Matches like PrepareNodeMergeProjection, but places unmatched sources next to the merged
        /// children so that the source order is kept. axisNode is the next matched destination node
        /// still ahead in source order. befExistNode is the last one passed.
        /// </summary>
        public Func<KzTreeNode, KzTreeNode, IEnumerable<KzTreeNode>, NodeProjection> PrepareNodeMergeProjection2<T>(Func<KzTreeNode, T> matcher)
        {
            return (destParentNode, srcNode, srcNodes) =>
            {
                Dictionary<T, List<int>> map = destParentNode.Nodes
                    .Select((n, i) => new { Key = matcher(n), Index = i })
                    .ToLookup(o => o.Key, o => o.Index)
                    .ToDictionary(lu => lu.Key, lu => lu.ToList());
                var through = new List<Tuple<KzTreeNode, int, NodeProjection>>();
                KzTreeNode axisNode = null;
                foreach (var srcNode_ in srcNodes)
                {
                    var key = matcher(srcNode_);
                    var result = map.InvokeIfContainsKey(key, list =>
                    {
                        int index = list[0];
                        list.RemoveAt(0);
                        if (list.Count == 0)
                            map.Remove(key);
                        // Only the first match sets the axis here; the second loop moves it
                        // forward.
                        if (axisNode == null)
                            axisNode = destParentNode.Nodes[index];
                        return Tuple.Create(srcNode_, index, NodeProjection.MergeWith(destParentNode.Nodes[index]));
                    }, Tuple.Create(srcNode_, 0, (NodeProjection)null));
                    through.Add(result);
                }
                KzTreeNode befExistNode = null;
                int offset = 0;
                // Trace with sources X, A, Y, Z, B, W, where A and B match dA and dB. X goes
                // before dA. A moves the axis to dB, so Y and Z go before dB. B clears the axis,
                // so W goes after dB with offset 0. Unmatched sources that come before any match,
                // when nothing matches at all, stay null and end up last.
                for (int i = 0; i < through.Count; i++)
                {
                    if (through[i].Item3 == null)
                    {
                        if (axisNode != null)
                        {
                            // Offset 0 is enough for a run of sources: Project inserts them in
                            // order, each at the axis node's Index as it stands at that moment.
                            through[i] = Tuple.Create(through[i].Item1, 0, NodeProjection.CreateBefore(axisNode, 0));
                        }
                        else
                        {
                            if (befExistNode != null)
                                through[i] = Tuple.Create(through[i].Item1, 0, NodeProjection.CreateAfter(befExistNode, offset++));
                        }
                    }
                    else
                    {
                        // At a matched entry the axis is that entry's own destination node, so it
                        // becomes the anchor for what follows.
                        befExistNode = axisNode;
                        offset = 0;
                        // Looks ahead for the next merged entry. Item2 of the rewritten tuples is
                        // never read again; Batch uses only the source and the projection.
                        var leapResult = through.Skip(i + 1).FirstOrDefault(result => (result.Item3 != null) && result.Item3.ExistingNode != null);
                        axisNode = (leapResult != null) ? leapResult.Item3.ExistingNode : null;
                    }
                }
                return NodeProjection.Batch(through.ToDictionary(
                    res => res.Item1,
                    res => res.Item3 ?? NodeProjection.CreateIntoLast()));
            };
        }
        #endregion NodeProjection

        #region ProjectNode - default & custom

        private Func<KzTreeNode, KzTreeNode, int, KzTreeNode> projectNode = null; // when not set, default = CreateCopyNode
        public Func<KzTreeNode, KzTreeNode, int, KzTreeNode> ProjectNode
        {
            // Assigning null restores CreateCopyNode; a custom delegate that returns null makes
            // Project skip that source's bars and children.
            get { return projectNode ?? CreateCopyNode; }
            set { projectNode = value; }
        }

        /// <summary>
        /// Inserts an empty node at index, which is a group node when the source is one, and then
        /// copies the source's content into it.
        /// </summary>
        public KzTreeNode CreateCopyNode(KzTreeNode srcNode, KzTreeNode destParentNode, int index)
        {
            KzTreeNode newNode = DestinationKzCommand.InsertNode(destParentNode, index, srcNode.IsGroupNode);
            // Saved and restored around CopyTo, so the copy keeps the stored node id it was given
            // on insertion, whatever CopyTo writes.
            UPString sid = newNode.S_STORED_NODEID;
            srcNode.CopyTo(newNode);
            newNode.S_STORED_NODEID = sid;
            return newNode;
        }
        #endregion ProjectNode - default & custom

        #region NodeProjected 
        private Action<KzTreeNode, KzTreeNode> nodeProjected = null;
        public Action<KzTreeNode, KzTreeNode> NodeProjected
        {
            get { return nodeProjected ?? ((_1, _2) => { }); }
            set { nodeProjected = value; }
        }
        #endregion NodeProjected

        #region ProjectBar - default & custom

        private Func<ActivityBar, KzTreeNode, ActivityBar> projectTaskBar = null;
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectTaskBar
        {
            // The task, group and milestone projectors fall back to ProjectActivityBar, so
            // replacing ProjectActivityBar changes every bar kind that has no projector of its
            // own.
            get { return projectTaskBar ?? ProjectActivityBar; }
            set { projectTaskBar = value; }
        }

        private Func<ActivityBar, KzTreeNode, ActivityBar> projectGroupBar = null;
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectGroupBar
        {
            get { return projectGroupBar ?? ProjectActivityBar; }
            set { projectGroupBar = value; }
        }

        private Func<ActivityBar, KzTreeNode, ActivityBar> projectMilestone = null;
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectMilestone
        {
            get { return projectMilestone ?? ProjectActivityBar; }
            set { projectMilestone = value; }
        }

        private Func<ActivityBar, KzTreeNode, ActivityBar> projectActivityBar = null; // when not set, default = CreateCopyActivityBar
        public Func<ActivityBar, KzTreeNode, ActivityBar> ProjectActivityBar
        {
            get { return projectActivityBar ?? CreateCopyActivityBar; }
            set { projectActivityBar = value; }
        }

        /// <summary>
        /// A group bar is copied onto the destination node's existing group bar when there is one,
        /// so a merged node does not get a second group bar. Otherwise a group bar is created for
        /// it. Any other bar is created with the source's milestone flag, filled from the source
        /// and then moved onto destNode.
        /// </summary>
        public ActivityBar CreateCopyActivityBar(ActivityBar srcABar, KzTreeNode destNode)
        {
            if (srcABar.IsGroupBar)
            {
                var exGroupAbar = destNode.AbstractBars.OfType<ActivityBar>().FirstOrDefault(abar => abar.IsGroupBar);
                if (exGroupAbar != null)
                {
                    srcABar.CopyTo(exGroupAbar, false);
                    return exGroupAbar;
                }
                else
                {
                    var newGroupAbar = DestinationKzCommand.CreateGroupBar(destNode);
                    srcABar.CopyTo(newGroupAbar, false);
                    return newGroupAbar;
                }
            }
            else
            {
                ActivityBar newAbar = DestinationKzCommand.CreateActivityBar(srcABar.IsMilestone);
                srcABar.CopyTo(newAbar, false);
                DestinationKzCommand.MoveBar(newAbar, destNode);
                return newAbar;
            }
        }

        private Action<ActivityBar, ActivityBar> taskBarProjected = null;
        public Action<ActivityBar, ActivityBar> TaskBarProjected
        {
            // Like the projectors, the per-kind callbacks fall back to ActivityBarProjected, whose
            // own default does nothing.
            get { return taskBarProjected ?? ActivityBarProjected; }
            set { taskBarProjected = value; }
        }

        private Action<ActivityBar, ActivityBar> groupBarProjected = null;
        public Action<ActivityBar, ActivityBar> GroupBarProjected
        {
            get { return groupBarProjected ?? ActivityBarProjected; }
            set { groupBarProjected = value; }
        }

        private Action<ActivityBar, ActivityBar> milestoneProjected = null;
        public Action<ActivityBar, ActivityBar> MilestoneProjected
        {
            get { return milestoneProjected ?? ActivityBarProjected; }
            set { milestoneProjected = value; }
        }

        private Action<ActivityBar, ActivityBar> activityBarProjected = null;
        public Action<ActivityBar, ActivityBar> ActivityBarProjected
        {
            get { return activityBarProjected ?? ((_1, _2) => { }); }
            set { activityBarProjected = value; }
        }
        #endregion ProjectBar - default & custom

        #region ProjectConstraint

        private Func<Constraint, ActivityBar, ActivityBar, Constraint> projectConstraint = null; // when not set, default = CreateCopyConstraint
        public Func<Constraint, ActivityBar, ActivityBar, Constraint> ProjectConstraint
        {
            get { return projectConstraint ?? CreateCopyConstraint; }
            set { projectConstraint = value; }
        }

        /// <summary>
        /// Links the two destination bars that Project has already mapped, and then copies the
        /// source constraint's remaining content.
        /// </summary>
        public Constraint CreateCopyConstraint(Constraint srcConstraint, ActivityBar destPrecedence, ActivityBar destSubsequent)
        {
            Constraint newConstraint = DestinationKzCommand.CreateConstraint(destPrecedence, destSubsequent);
            srcConstraint.CopyTo(newConstraint);
            return newConstraint;
        }

        private Action<Constraint, Constraint> constraintProjected = null;
        public Action<Constraint, Constraint> ConstraintProjected
        {
            get { return constraintProjected ?? ((_1, _2) => { }); }
            set { constraintProjected = value; }
        }
        #endregion ProjectConstraint

        #region ProjectResourceBar
        private Func<ResourceBar, int, ActivityBar, ResourceBar> projectResourceBar = null; // when not set, default = CreateCopyResourceBar
        public Func<ResourceBar, int, ActivityBar, ResourceBar> ProjectResourceBar
        {
            get { return projectResourceBar ?? CreateCopyResourceBar; }
            set { projectResourceBar = value; }
        }

        /// <summary>
        /// Project always passes -1 as index. The new resource bar is created with the source's
        /// S_RES_CODE before the rest is copied.
        /// </summary>
        public ResourceBar CreateCopyResourceBar(ResourceBar srcRBar, int index, ActivityBar destABar)
        {
            ResourceBar newRBar = DestinationKzCommand.InsertResourceBarCore(destABar, index, srcRBar.S_RES_CODE);
            srcRBar.CopyTo(newRBar, false);
            return newRBar;
        }

        private Action<ResourceBar, ResourceBar> resourceBarProjected = null;
        public Action<ResourceBar, ResourceBar> ResourceBarProjected
        {
            get { return resourceBarProjected ?? ((_1, _2) => { }); }
            set { resourceBarProjected = value; }
        }
        #endregion ProjectResourceBar

        #region Projection
        /// <summary>
        /// Rejects resource trees on either side and requires milestone sources to go under a
        /// milestone parent, and other sources under a non-milestone one. If cancellation or any
        /// exception stops the recursive pass, the changes made so far in the destination remain,
        /// and no constraint is rebuilt.
        /// </summary>
        public ProjectionResult Project(KzTreeNode destParentNode, IEnumerable<KzTreeNode> srcNodes, CancellationToken canceller)
        {
            if (srcNodes.Any(srcNode => srcNode.TreeId == TreeId.Resource) || destParentNode.TreeId == TreeId.Resource)
                throw new NotSupportedException("projection of resource tree is not supported.");
            if ((srcNodes.Any(srcNode => srcNode.TreeId == TreeId.Milestone) && destParentNode.TreeId != TreeId.Milestone) ||
                (srcNodes.Any(srcNode => srcNode.TreeId != TreeId.Milestone) && destParentNode.TreeId == TreeId.Milestone))
                throw new ArgumentException("invalid projection pair (source/destination).");
            HashSet<Constraint> constraintsStorage = new HashSet<Constraint>();
            ProjectionResult mapResult = new ProjectionResult();
            Project(destParentNode, srcNodes, constraintsStorage, mapResult, canceller);
            // Runs only after the whole tree is projected, so both ends of a constraint are
            // findable in ActivityBarMap. A constraint that reaches a bar outside the projected
            // set, or whose projector returns null, is dropped and left out of ConstraintMap.
            foreach (Constraint constraint in constraintsStorage)
            {
                ActivityBar prec = mapResult.ActivityBarMap.GetValueOrDefault(constraint.Precedence);
                ActivityBar subs = mapResult.ActivityBarMap.GetValueOrDefault(constraint.Subsequent);
                if (prec != null && subs != null)
                {
                    Constraint newConstraint = ProjectConstraint(constraint, prec, subs);
                    if (newConstraint != null)
                    {
                        mapResult.ConstraintMap[constraint] = newConstraint;
                        ConstraintProjected(constraint, newConstraint);
                    }
                }
            }
            return mapResult;
        }

        /// <summary>
        /// Handles one level of siblings and recurses into each projected node's children; the
        /// cancellation check at entry therefore runs once for each source node whose children are
        /// walked, plus once for the top level.
        /// </summary>
        private void Project(
            KzTreeNode destParentNode,
            IEnumerable<KzTreeNode> srcNodes,
            HashSet<Constraint> constraintsStorage,
            ProjectionResult mapResult,
            CancellationToken canceller)
        {
            canceller.ThrowIfCancellationRequested();

            #region node projection
            Dictionary<KzTreeNode, NodeProjection> allprep = null;
            foreach (var srcNode in srcNodes)
            {
                KzTreeNode projectedNode = null;
                // The first source always calls PrepareNodeProjection. Once a batch result is
                // cached, later sources read their entry from it and call again only when their
                // entry is missing.
                NodeProjection projection = (allprep == null)
                    ? PrepareNodeProjection(destParentNode, srcNode, srcNodes)
                    : allprep.GetValueOrDefault(srcNode, () => PrepareNodeProjection(destParentNode, srcNode, srcNodes));
                if (projection.AllPreparations != null)
                {
                    allprep = projection.AllPreparations;
                    projection = allprep[srcNode];
                }
                // A mode not listed here leaves projectedNode null, so that source gets no bars
                // and its children are skipped, and it never appears in NodeMap.
                switch (projection.Mode)
                {
                    case ProjectionMode.Merge:
                        projectedNode = projection.ExistingNode;
                        break;
                    case ProjectionMode.CreateNew:
                        projectedNode = ProjectNode(srcNode, destParentNode, projection.Index);
                        break;
                    case ProjectionMode.CreateNewBefore:
                        // Index is read at insertion time, so earlier insertions in this loop are
                        // already counted in it.
                        projectedNode = ProjectNode(srcNode, destParentNode, projection.ExistingNode.Index + projection.Offset);
                        break;
                    case ProjectionMode.CreateNewAfter:
                        projectedNode = ProjectNode(srcNode, destParentNode, projection.ExistingNode.Index + 1 + projection.Offset);
                        break;
                }

                #endregion node projection

                #region bar projection
                if (projectedNode != null)
                {
                    var srcNodeAbars = srcNode.AbstractBars.OfType<ActivityBar>().ToList();
                    foreach (var srcNodeAbar in srcNodeAbars)
                    {
                        // The constraints are listed before the bar is projected: the projector
                        // may create constraints on the same bars.
                        var srcCstrs = srcNodeAbar.Constraints.ToList(); // cache it, because the cstr list could be modified during projection.
                        var barProjectorByType = (srcNodeAbar.IsGroupBar) ? ProjectGroupBar : (srcNodeAbar.IsMilestone ? ProjectMilestone : ProjectTaskBar);
                        var barProjectedHandlerByType = (srcNodeAbar.IsGroupBar) ? GroupBarProjected : (srcNodeAbar.IsMilestone ? MilestoneProjected : TaskBarProjected);
                        var projectedNodeAbar = barProjectorByType.Invoke(srcNodeAbar, projectedNode);
                        if (projectedNodeAbar != null)
                        {
                            var srcNodeRbars = srcNodeAbar.ResourceBars.ToList(); // because original list will be changed by Projector.
                            foreach (var srcRbar in srcNodeRbars)
                            {
                                // Resource bars are projected only for bars that were copied,
                                // always in source order with index -1.
                                var projectedRbar = ProjectResourceBar(srcRbar, -1, projectedNodeAbar);
                                if (projectedRbar != null)
                                    ResourceBarProjected(srcRbar, projectedRbar);
                            }
                            mapResult.ActivityBarMap[srcNodeAbar] = projectedNodeAbar;
                            barProjectedHandlerByType(srcNodeAbar, projectedNodeAbar);

                            // A constraint between two projected bars is seen from both ends, and
                            // the HashSet keeps it once so that it is rebuilt only once.
                            foreach (Constraint cstr in srcCstrs)
                                constraintsStorage.Add(cstr);
                        }
                    }
                    // The node is recorded and announced only after its own bars are done, and
                    // before its children are visited.
                    mapResult.NodeMap[srcNode] = projectedNode;
                    NodeProjected(srcNode, projectedNode);
                    // extends to child-node
                    Project(projectedNode, srcNode.Nodes, constraintsStorage, mapResult, canceller);
                    #endregion bar projection
                }
            }
        }
        #endregion Projection
    }
}
