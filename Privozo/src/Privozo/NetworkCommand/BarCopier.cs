/*
 * Copies a set of activity bars from a source KZDocument into a destination one, along with the
 * tree nodes they hang on and the resource definitions they use. DOCSCopyActivityBars turns one
 * destination parent into per-tree COPY_DSTINFO entries. DOCSCopyActivityBarsEx first builds
 * destination nodes for every source node of every bar, then copies the bar network and places
 * each copy. Source and destination nodes are linked through nodeMap, a dictionary shared by
 * reference with NodePathCopyHelper, so the nodes the helper creates are the ones placement looks
 * up later. Results build up in Added and AddedResourceDefs across calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Constraint = Privozo.Network.Constraint;
using Privozo.DataType;
using Privozo.Network;
using ZalriTra.KzTools.Properties;

namespace Privozo.NetworkCommand
{
    public class BarCopier
    {
        public BarCopier(KZDocument docSrc, KZDocument docDst)
        {
            this.docDst = docDst;
            this.docSrc = docSrc;

            // Field initializers run before this body, so nodeMap already holds its empty
            // dictionary here. The helper gets that same instance rather than a copy, so nodes it
            // maps are visible to this class.
            this.nodePathCopyHelper = new NodePathCopyHelper(docDst, docSrc);
            this.nodePathCopyHelper.NodeMap = this.nodeMap;
        }

        /// <summary>
        /// Maps source nodes to destination nodes. A caller can supply a prefilled map so those
        /// source nodes reuse existing destination nodes, because CreateTargetNodes and the helper
        /// skip every node already present. The setter hands the new instance to the helper so both
        /// keep sharing one map.
        /// </summary>
        public IDictionary<KzTreeNode, KzTreeNode> NodeMap
        {
            get { return nodeMap; }

            set
            {
                nodeMap = value;
                this.nodePathCopyHelper.NodeMap = value;
            }
        }

        /// <summary>
        /// Copied bars that were placed in the destination, in placement order; a bar that
        /// SetTreeNodeToBar rejects is not listed.
        /// </summary>
        public List<ActivityBar> Added
        {
            get { return added; }
        }

        /// <summary>
        /// Resource codes for which a new A_RDEF row was created in the destination.
        /// </summary>
        public List<UPString> AddedResourceDefs
        {
            get { return addedResourceDefs; }
        }

        public List<string> GetAddedResourceDefCodes()
        {
            List<string> list = new List<string>(this.addedResourceDefs.Count);
            foreach (UPString item in this.addedResourceDefs)
            {
                // A null entry becomes an empty string, so the list holds one code for each added
                // definition.
                list.Add(item?.ToString() ?? string.Empty);
            }
            return list;
        }

        /// <summary>
        /// Returns false at once for a null parent. Otherwise it builds destination info so the
        /// main source tree lands under nodeNewParent at iIndexOfNewParent, while the other trees
        /// follow the given copy mode (0 merge, 1 insert, 2 unsorted).
        /// </summary>
        public virtual bool DOCSCopyActivityBars(KzTreeNode nodeNewParent,
            int iIndexOfNewParent,
            int iCopyModeOfOtherTrees_0Merge_1Insert_2Unsorted,
            bool bIncludeRootNodeForOtherTrees,
            TREEID idTreeSrcMain,
            IEnumerable<ActivityBar> arrayActivityBars)
        {
            if (nodeNewParent == null)
                return false;

            KZCommand.COPY_DSTINFO[] infoDst
                = MakeDstInfo(nodeNewParent,
                              iCopyModeOfOtherTrees_0Merge_1Insert_2Unsorted,
                              bIncludeRootNodeForOtherTrees,
                              idTreeSrcMain,
                              iIndexOfNewParent);

            return DOCSCopyActivityBarsEx(infoDst, arrayActivityBars);
        }

        /**
         * prepares KZCommand.COPY_DSTINFO for every tree
         */
        private KZCommand.COPY_DSTINFO[] MakeDstInfo(KzTreeNode nodeNewParent,
            int copyMode, bool bIncludeRootNodeForOtherTrees,
            TREEID idTreeSrcMain,
            int iIndexOfNewParent)
        {
            // Indexed by TREEID value, with one slot per source tree up to ID_MS.
            KZCommand.COPY_DSTINFO[] infoDst
                = new KZCommand.COPY_DSTINFO[(int)TREEID.ID_MS + 1];
            
            // Every tree starts out mapped to itself with the caller's mode. The null parent and
            // index -1 are filled in later: DOCSCopyActivityBarsEx replaces a null parent with
            // that tree's destination root.
            for (int nID = (int)TREEID.ID_MIN;
                nID <= (int)TREEID.ID_MS;
                nID++)
            {
                infoDst[nID].idTreeID = (TREEID)nID;
                infoDst[nID].iPasteMode_0Merge_1Insert_2Unsorted_3Flat = copyMode;
                infoDst[nID].nodeParent = null; // wildcard
                infoDst[nID].iIndex = -1;       // wildcard
                infoDst[nID].bIncludeRoot = bIncludeRootNodeForOtherTrees;
            }

            TREEID idTreeDst = KZCommand.GetTreeID(docDst, nodeNewParent);
            // The main source tree is redirected to the tree that holds nodeNewParent, in mode 3,
            // so its nodes are pasted directly under that parent without their root.
            infoDst[(int)idTreeSrcMain].idTreeID = idTreeDst;
            infoDst[(int)idTreeSrcMain].iPasteMode_0Merge_1Insert_2Unsorted_3Flat = 3;
            infoDst[(int)idTreeSrcMain].nodeParent = nodeNewParent;
            infoDst[(int)idTreeSrcMain].iIndex = iIndexOfNewParent;
            infoDst[(int)idTreeSrcMain].bIncludeRoot = false;

            // When the main tree moves to another tree, that tree's own slot is sent back to the
            // main tree's ID in unsorted mode, swapping the two. Example: main tree A with
            // destination tree B gives slot A -> B (mode 3, under nodeNewParent) and slot B -> A
            // (mode 2, into A's unsorted group).
            if (idTreeSrcMain != idTreeDst)
            {
                infoDst[(int)idTreeDst].idTreeID = idTreeSrcMain;
                infoDst[(int)idTreeDst].iPasteMode_0Merge_1Insert_2Unsorted_3Flat = 2;
                infoDst[(int)idTreeDst].nodeParent = null;  // wildcard
                infoDst[(int)idTreeDst].iIndex = -1;        // wildcard
            }

            return infoDst;
        }

        /// <summary>
        /// Callers may pass their own destination info, and this method changes that array in
        /// place. It returns false when a node path cannot be created, and the bar copy then never
        /// starts; nodes created before that point stay in the destination and in NodeMap.
        /// </summary>
        public virtual bool DOCSCopyActivityBarsEx(KZCommand.COPY_DSTINFO[] infoDst, IEnumerable<ActivityBar> arrayActivityBars)
        {
            for (int i = 0; i < infoDst.Length; i++)
            {
                // A null parent is the wildcard; it is resolved to the destination root of the
                // tree this entry maps to.
                if (infoDst[i].nodeParent == null)
                {
                    infoDst[i].nodeParent = docDst.RootNodes[(int)infoDst[i].idTreeID];
                }
            }

            // Duplicates are dropped here so that each bar is copied only once.
            List<ActivityBar> bars = MakeBarList(arrayActivityBars);

            try
            {
                CreateTargetNodes(infoDst, bars);
            }
            catch (KZCommandException)
            {
                return false;
            }

            // CopyBars runs only after every needed destination node exists, because placement
            // looks up each source node in nodeMap.
            CopyBars(infoDst, bars);

            return true;
        }

        /// <summary>
        /// Keeps the first occurrence of each bar, in input order. The dictionary only serves as a
        /// seen-set, and its values are never read.
        /// </summary>
        private static List<ActivityBar> MakeBarList(IEnumerable<ActivityBar> bars)
        {
            List<ActivityBar> resultBars = new List<ActivityBar>();
            Dictionary<ActivityBar, bool> map = new Dictionary<ActivityBar, bool>();
            foreach (ActivityBar bar in bars)
            {
                if (!map.ContainsKey(bar))
                {
                    map.Add(bar, true);
                    resultBars.Add(bar);
                }
            }
            return resultBars;
        }
        
        /// <summary>
        /// For every node a bar has in trees ID_SINGLE_MIN to ID_MS, makes sure nodeMap holds a
        /// destination node for it, creating the path in the destination tree where needed. Throws
        /// KZCommandException when a tree maps to the resource tree or when a path cannot be
        /// pasted.
        /// </summary>
        private void CreateTargetNodes(KZCommand.COPY_DSTINFO[] infoDst, IEnumerable<ActivityBar> bars)
        {
            foreach (ActivityBar bar in bars)
            {
                for (int iTREEID = (int)TREEID.ID_SINGLE_MIN;
                    iTREEID <= (int)TREEID.ID_MS;
                    iTREEID++)
                {
                    KzTreeNode nodeSrc = bar.GetTreeNode((TREEID)iTREEID);
                    if (nodeSrc == null)
                        continue;
                    // This node was already mapped, by an earlier bar or by a prefilled map, so
                    // that destination node is reused.
                    if (nodeMap.ContainsKey(nodeSrc))
                        continue;

                    if (infoDst[iTREEID].idTreeID == TREEID.ID_MIN)
                    {
                        throw new KZCommandException(Resources.ERROR_CANNOT_COPY_TO_RESOURCE_TREE);
                    }

                    KzTreeNode nodeParent = infoDst[iTREEID].nodeParent;
                    // The destination parent is not a group node, so the source node is mapped
                    // straight onto it and no path is copied. Every bar's node from this tree then
                    // lands on that one node.
                    if (!KZCommand.IsGroupNode(nodeParent))
                    {
                        nodeMap.Add(nodeSrc, nodeParent);
                        continue;
                    }

                    KzTreeNode nodeOtherRoot;
                    // Chooses the second argument for _DOCSGetReferenceNodePath: null when the
                    // root is to be included, and otherwise the source tree's root in modes 0 and
                    // 1, or the node's own parent in modes 2 and 3.
                    switch (infoDst[iTREEID].iPasteMode_0Merge_1Insert_2Unsorted_3Flat)
                    {
                        case 0:     // MERGE
                        case 1:     // INSERT
                            if (infoDst[iTREEID].bIncludeRoot)
                            {
                                nodeOtherRoot = null;
                            }
                            else
                            {
                                nodeOtherRoot = docSrc.RootNodes[iTREEID];
                            }
                            break;

                        case 2:     // PLACE At unsorted nodes
                        case 3:     // Source node
                            nodeOtherRoot = nodeSrc.Parent;
                            break;

                        default:
                            nodeOtherRoot = null;
                            break;
                    }

                    List<KzTreeNode> pathRelativeNodePathSrc
                        = KZCommand._DOCSGetReferenceNodePath(nodeSrc,
                                                              nodeOtherRoot);

                    // Mode 0 is the only mode that lets the helper reuse a group with the same
                    // name; modes 1 to 3 insert new nodes for every unmapped path element.
                    switch (infoDst[iTREEID].iPasteMode_0Merge_1Insert_2Unsorted_3Flat)
                    {
                        case 0:
                            // Merge
                            CopyAPath(nodeParent,
                                      false,       // append
                                      infoDst[iTREEID].iIndex,
                                      pathRelativeNodePathSrc);
                            break;

                        case 1:
                            // Insert
                            CopyAPath(nodeParent,
                                      true,        // insert
                                      infoDst[iTREEID].iIndex,
                                      pathRelativeNodePathSrc);
                            break;

                        case 2:
                            // Place unsorted
                            KzTreeNode nodeSingleRoot
                                = docDst.RootNodes[(int)infoDst[iTREEID].idTreeID].LastNode;

                            // The last child of a destination root serves as its unsorted group,
                            // the same rule NodePathCopyHelper follows when it leaves a root's
                            // last child out of searches.
                            CopyAPath(nodeSingleRoot,
                                      true,        // insert
                                      infoDst[iTREEID].iIndex,
                                      pathRelativeNodePathSrc);
                            break;

                        case 3:
                            // COPY SourceNode
                            CopyAPath(nodeParent,
                                      true,        // insert
                                      infoDst[iTREEID].iIndex,
                                      pathRelativeNodePathSrc);
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the insert/merge switch on the shared helper before each copy, because one helper
        /// serves all trees and modes. Passing bCheckOnly false makes an invalid parent throw, and
        /// DOCSCopyActivityBarsEx turns that into false; callers here ignore the returned bool.
        /// </summary>
        private bool CopyAPath(KzTreeNode nodeNewParent,
                               bool inserting,
                               int iIndexOfInsert,
                               List<KzTreeNode> pathRelativeNodePathSrc)
        {
            this.nodePathCopyHelper.Inserting = inserting;
            return this.nodePathCopyHelper.Copy(nodeNewParent,
                                                iIndexOfInsert,
                                                pathRelativeNodePathSrc,
                                                false);
        }

        private void CopyBars(KZCommand.COPY_DSTINFO[] infoDst, IEnumerable<ActivityBar> bars)
        {
            // The index is the source tree ID and the value is the destination tree ID from
            // infoDst. For example, after the swap in MakeDstInfo, slot A holds B.
            TREEID[] mapSrcToDstTREEID_CanBeNull = new TREEID[(int)TREEID.ID_MS + 1];
            for (int iTREEID = (int)TREEID.ID_MIN;
                iTREEID <= (int)TREEID.ID_MS;
                iTREEID++)
            {
                mapSrcToDstTREEID_CanBeNull[iTREEID] = infoDst[iTREEID].idTreeID;
            }

            // Runs on the original bars, reading each ResourceBar's code, before any copy of the
            // network is made.
            ResolveResourceDefs(bars);

            List<ActivityBar> newActivityBars = new List<ActivityBar>();
            List<Constraint> newConstraints = new List<Constraint>();

            CopyNetwork(bars, newActivityBars, newConstraints);

            // Placement may detach constraints and remove them from newConstraints, so only the
            // constraints still listed afterwards are added below.
            AttachToTree(newActivityBars, 
                         newConstraints,
                         mapSrcToDstTREEID_CanBeNull);

            /*
             * Add newConstraints last in the constraint collection
             */
            foreach (Constraint c in newConstraints)
            {
                docDst.Constraints.Add(c);
            }
        }

        /// <summary>
        /// For each resource code the bars use that the destination lacks, creates an A_RDEF row
        /// and its A_AV rows in the destination. Each new code is added to defMap, so a code used
        /// by several resource bars is created only once. If anything was created,
        /// _MergeTREE_RFromA_RDEF is then called on a new command for the destination.
        /// </summary>
        private void ResolveResourceDefs(IEnumerable<ActivityBar> bars)
        {
            Dictionary<UPString, bool> defMap = MakeResourceDefMap();
            
            // defs is only used to tell whether any definition was created.
            Dictionary<UPString, DataRow> defs = new Dictionary<UPString, DataRow>();
            
            foreach (ActivityBar bar in bars)
            {
                foreach (ResourceBar rb in bar.ResourceBars)
                {
                    UPString defName = rb.S_RES_CODE;

                    if (defMap.ContainsKey(defName))
                        continue;
                    
                    DataRow defRow = CreateResourceDef(defName);
                    defs.Add(defName, defRow);
                    defMap.Add(defName, false);

                    CreateResourceAvailability(defName);

                    this.addedResourceDefs.Add(defName);
                }
            }

            if (defs.Count > 0)
            {
                KZCommand cmd = new KZCommand(docDst, false);
                cmd._MergeTREE_RFromA_RDEF();
            }
        }

        /**
         * Makes the map of the resource names defined in the destination
         */
        private Dictionary<UPString, bool> MakeResourceDefMap()
        {
            // Duplicate codes in A_RDEF are skipped so that Dictionary.Add cannot throw; only the
            // keys are used.
            Dictionary<UPString, bool> map = new Dictionary<UPString, bool>();
            foreach (DataRow a_rdef in docDst.KZDataSet.Tables["A_RDEF"].Rows)
            {
                UPString name;
                KZConvert.To(out name, a_rdef["CODE"]);
                if (map.ContainsKey(name))
                    continue;

                map.Add(name, false);
            }
            return map;
        }

        /// <summary>
        /// Adds one A_RDEF row for the code to the destination. When the source has a resource
        /// master row, it is copied by position for every destination column, so the source row
        /// needs at least as many columns in the same order. Without a source row, a row holding
        /// only defaults is built.
        /// </summary>
        private DataRow CreateResourceDef(UPString code)
        {
            DataTable defTable = docDst.KZDataSet.Tables["A_RDEF"];
            DataRow a_rdef = defTable.NewRow();

            DataRow srcRow = KZCommand.GetDataRowOfResourceMaster(this.docSrc,
                                                          code);

            if (srcRow == null)
            {
                /*
                 * The source has no resource master for this code.
                 * Use an empty resource master as a default in that case.
                 */
                a_rdef["CODE"] = code;
                a_rdef["DES"] = "";
                a_rdef["AGG_FORCE"] = 2;
                a_rdef["NOTE1"] = "";
                a_rdef["PRIVATE"] = "";
            }
            else
            {
                int size = defTable.Columns.Count;
                // Copy this definition
                for (int n = 0; n < size; n++)
                {
                    a_rdef[n] = srcRow[n];
                }
            }

            defTable.Rows.Add(a_rdef);

            return a_rdef;
        }

        private void CreateResourceAvailability(UPString code)
        {
            DataTable avTable = docSrc.KZDataSet.Tables["A_AV"]; // always from source
            DataTable dstAvTable = docDst.KZDataSet.Tables["A_AV"];

            // Every source A_AV row whose S_CODE equals the code is copied by position, using the
            // source column count, so the destination table needs at least as many columns in the
            // same order. If no row matches, the destination is left unchanged.
            foreach (DataRow av in avTable.Rows)
            {
                UPString defName;
                KZConvert.To(out defName, av["S_CODE"]);
                if (defName != code)
                    continue;

                // Add a new DataRow for this Resource Availability
                DataRow availability = dstAvTable.NewRow();
                int size = avTable.Columns.Count;

                // Copy availability
                for (int n = 0; n < size; n++)
                {
                    availability[n] = av[n];
                }
                dstAvTable.Rows.Add(availability);
            }
        }

        private static void CopyNetwork(IEnumerable<ActivityBar> arrayActivityBars,
            ICollection<ActivityBar> newActivityBars,
            ICollection<Constraint> newConstraints)
        {
            KZCommand._NewCopyOfNetwork(arrayActivityBars,
                                        newActivityBars,
                                        newConstraints);
        }

        /// <summary>
        /// Places each copied bar. The nodes a copy carries are looked up as source nodes in
        /// nodeMap. A bar with no mapped node goes to the unsorted group; for any other bar
        /// SetTreeNodeToBar decides, and a bar it rejects is added neither to the document nor to
        /// Added.
        /// </summary>
        private void AttachToTree(IEnumerable<ActivityBar> bars,
            ICollection<Constraint> newConstraints,
            TREEID[] mapSrcToDstTREEID_CanBeNull)
        {
            // Read once for the whole loop. SetTreeNodeToBar receives it by value, so a mode
            // obtained there from QueryGroupbarOverwriteOption applies only to that one bar, and
            // the query can run again for the next bar.
            GroupbarOverwriteMode groupbarOverwriteMode = GetGroupBarOverwriteOption();

            foreach (ActivityBar newA in bars)
            {
                KzTreeNode nodeSrc = GetConnectedNode(newA);
                
                if (nodeSrc == null)
                {
                    AttachToUnsortedNode(newA);
                    this.added.Add(newA);
                    continue;
                }

                if (!SetTreeNodeToBar(newA, 
                                      nodeSrc,
                                      newConstraints,
                                      groupbarOverwriteMode,
                                      mapSrcToDstTREEID_CanBeNull))
                    continue;

                newA.CorrectTreeNodeRelations();

                docDst.ActivityBars.Add(newA);
                foreach (ResourceBar rb in newA.ResourceBars)
                {
                    docDst.ResourceBars.Add(rb);
                }

                KZCommand cmd = new KZCommand(docDst, false);
                cmd._AttachToTrees(newA, false);
                this.added.Add(newA);
            }
        }

        /// <summary>
        /// Points the copied bar at destination nodes according to where its connected node landed.
        /// Returns false only when the destination group node already has a group bar and the
        /// overwrite mode is not OVERWRITE. Every branch clears the resource-tree node of the bar,
        /// or of each of its resource bars if it has any.
        /// </summary>
        private bool SetTreeNodeToBar(ActivityBar newA,
                                      KzTreeNode nodeSrc,
                                      ICollection<Constraint> newConstraints,
                                      GroupbarOverwriteMode groupbarOverwriteMode, 
                                      TREEID[] mapSrcToDstTREEID_CanBeNull)
        {
            // The indexer requires nodeSrc to be a key. CreateTargetNodes maps every non-null node
            // a bar has in trees ID_SINGLE_MIN to ID_MS.
            KzTreeNode nodeDst = nodeMap[nodeSrc];
            TREEID iTreeID = KZCommand.GetTreeID(docDst, nodeDst);

            // A bar that lands in the milestone tree becomes a milestone: it has no home tree and
            // no resource bars, and only its milestone node is set.
            if (iTreeID == TREEID.ID_MS)
            {
                newA.S_HOMETREEID = (int)TREEID.ID_NONE;
                newA.S_STATUS |= ARCS.ARCS_MILESTONE;
                newA.ResourceBars.Clear();
                newA.SetTreeNode(TREEID.ID_MS, nodeDst);
                newA.SetTreeNode(TREEID.ID_MIN, null);
            }
            else if (KZCommand.IsGroupNode(nodeDst))
            {
                // This is an ordinary group node with no bars yet, so the copy becomes its group
                // bar. The constraint loop ends only if Detach removes c from newA.Constraints.
                // Each detached constraint is also dropped from newConstraints, so it is never
                // added to the destination.
                if (!KZCommand.IsUnsortedGroupNode(nodeDst, true) &&
                    nodeDst.AbstractBars.Count == 0)
                {
                    newA.S_HOMETREEID = (int)iTreeID;
                    newA.S_STATUS &= ~ARCS.ARCS_MILESTONE;
                    newA.SetTreeNode(iTreeID, nodeDst);

                    if (newA.ResourceBars.Count == 0)
                    {
                        newA.SetTreeNode(TREEID.ID_MIN, null);
                    }
                    else
                    {
                        foreach (ResourceBar resBar in newA.ResourceBars)
                        {
                            resBar.SetTreeNode(TREEID.ID_MIN, null);
                        }
                    }

                    while (newA.Constraints.Count > 0)
                    {
                        Constraint c = newA.Constraints[0];
                        c.Detach();
                        newConstraints.Remove(c);
                    }
                }
                else if (nodeDst.AbstractBars.Count > 0 &&
                         nodeDst.GroupBar != null)
                {
                    // The group already carries bars and a group bar. UNKNOWN triggers the query.
                    // OVERWRITE deletes the old group bar and then handles the copy as in the
                    // empty-group case; any other answer rejects the copy.
                    if (groupbarOverwriteMode == GroupbarOverwriteMode.UNKNOWN)
                    {
                        groupbarOverwriteMode = QueryGroupbarOverwriteOption();
                    }
                    if (groupbarOverwriteMode == GroupbarOverwriteMode.OVERWRITE)
                    {
                        ActivityBar oldGroupBar = nodeDst.GroupBar;
                        RemoveOldGroupBar(oldGroupBar);

                        newA.S_HOMETREEID = (int)iTreeID;
                        newA.S_STATUS &= ~ARCS.ARCS_MILESTONE;
                        newA.SetTreeNode(iTreeID, nodeDst);

                        if (newA.ResourceBars.Count == 0)
                        {
                            newA.SetTreeNode(TREEID.ID_MIN, null);
                        }
                        else
                        {
                            foreach (ResourceBar resBar in newA.ResourceBars)
                            {
                                resBar.SetTreeNode(TREEID.ID_MIN, null);
                            }
                        }

                        while (newA.Constraints.Count > 0)
                        {
                            Constraint c = newA.Constraints[0];
                            c.Detach();
                            newConstraints.Remove(c);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Send it to unsorted group
                    newA.S_HOMETREEID = (int)TREEID.ID_NONE;
                    newA.S_STATUS &= ~ARCS.ARCS_MILESTONE;
                    // This branch is reached for an unsorted group, or for a group that has bars
                    // but no group bar. Every tree node from ID_SINGLE_MIN to ID_MS is cleared, so
                    // the bar keeps no node.
                    for (int i = (int)TREEID.ID_SINGLE_MIN;
                        i <= (int)TREEID.ID_MS;
                        i++)
                    {
                        newA.SetTreeNode((TREEID)i, null);
                    }
                    if (newA.ResourceBars.Count == 0)
                    {
                        newA.SetTreeNode(TREEID.ID_MIN, null);
                    }
                    else
                    {
                        foreach (ResourceBar resBar in newA.ResourceBars)
                        {
                            resBar.SetTreeNode(TREEID.ID_MIN, null);
                        }
                    }
                    newA.CorrectTreeNodeRelations();
                }
            }
            else if (newA.IsGroupBar || newA.IsMilestone)
            {
                // The destination is a leaf, so a copied group bar or milestone is turned into an
                // ordinary bar. Its flags and all of its tree nodes are cleared, and then only the
                // leaf in its tree is set.
                newA.S_HOMETREEID = (int)TREEID.ID_NONE;
                newA.S_STATUS &= ~ARCS.ARCS_MILESTONE;
                for (int i = (int)TREEID.ID_SINGLE_MIN;
                    i <= (int)TREEID.ID_MS;
                    i++)
                {
                    newA.SetTreeNode((TREEID)i, null);
                }
                newA.SetTreeNode(iTreeID, nodeDst);
                if (newA.ResourceBars.Count == 0)
                {
                    newA.SetTreeNode(TREEID.ID_MIN, null);
                }
                else
                {
                    foreach (ResourceBar resBar in newA.ResourceBars)
                    {
                        resBar.SetTreeNode(TREEID.ID_MIN, null);
                    }
                }
            }
            else
            {
                // An ordinary bar keeps each tree node that was mapped, moved to the destination
                // tree ID for that source tree; unmapped trees are cleared. The source nodes are
                // read first, because a tree mapped onto another overwrites that tree's node.
                KzTreeNode[] nodesSrc = new KzTreeNode[(int)TREEID.ID_SINGLE_MAX + 1];
                for (int i = (int)TREEID.ID_SINGLE_MIN; i <= (int)TREEID.ID_SINGLE_MAX; i++)
                    nodesSrc[i] = newA.GetTreeNode((TREEID)i);
                for (int iTREEID = (int)TREEID.ID_SINGLE_MIN;
                    iTREEID <= (int)TREEID.ID_SINGLE_MAX;
                    iTREEID++)
                {
                    TREEID mapedIDIfExisting;
                    // With the map from CopyBars, a swapped tree writes into its new ID; for
                    // example, a node taken from tree A is set in slot B.
                    if (mapSrcToDstTREEID_CanBeNull != null)
                    {
                        mapedIDIfExisting = mapSrcToDstTREEID_CanBeNull[iTREEID];
                    }
                    else
                    {
                        mapedIDIfExisting = (TREEID)iTREEID;
                    }
                    KzTreeNode n = nodesSrc[iTREEID];
                    if (n == null ||
                        !nodeMap.ContainsKey(n))
                    {
                        newA.SetTreeNode(mapedIDIfExisting, null);
                        continue;
                    }
                    nodeDst = nodeMap[n];
                    newA.SetTreeNode(mapedIDIfExisting, nodeDst);
                }
                if (newA.ResourceBars.Count == 0)
                {
                    newA.SetTreeNode(TREEID.ID_MIN, null);
                }
                else
                {
                    foreach (ResourceBar resBar in newA.ResourceBars)
                    {
                        resBar.SetTreeNode(TREEID.ID_MIN, null);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the old group bar through a new command on the destination, before the copy
        /// takes over the group node.
        /// </summary>
        private void RemoveOldGroupBar(ActivityBar oldGroupBar)
        {
            KZCommand cmd = new KZCommand(docDst, false);
            cmd.DeleteActivityBar(oldGroupBar);
        }

        /// <summary>
        /// Picks the source node that decides placement: a group bar's node in its home tree, a
        /// milestone's node in the milestone tree, and otherwise the first single-tree node present
        /// in nodeMap. A null result sends the bar to the unsorted group.
        /// </summary>
        private KzTreeNode GetConnectedNode(ActivityBar newA)
        {
            if (newA.IsGroupBar)
            {
                return newA.GetTreeNode((TREEID)newA.S_HOMETREEID);
            }
            if (newA.IsMilestone)
            {
                return newA.GetTreeNode(TREEID.ID_MS);
            }
            for (int iSTREEID = (int)TREEID.ID_SINGLE_MIN;
                iSTREEID <= (int)TREEID.ID_SINGLE_MAX;
                iSTREEID++)
            {
                KzTreeNode n = newA.GetTreeNode((TREEID)iSTREEID);
                if (n != null &&
                    this.nodeMap.ContainsKey(n))
                {
                    return n;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the single-tree nodes (not the milestone tree) and the resource-tree links, then
        /// adds the bar and its resource bars to the destination and attaches them. Unlike the
        /// group-bar branches, this leaves the bar's constraints in place.
        /// </summary>
        private void AttachToUnsortedNode(ActivityBar bar)
        {
            for (int nTREEID = (int)TREEID.ID_SINGLE_MIN;
                nTREEID <= (int)TREEID.ID_SINGLE_MAX;
                nTREEID++)
            {
                bar.SetTreeNode((TREEID)nTREEID, null);
            }
            if (bar.ResourceBars.Count == 0)
            {
                bar.SetTreeNode(TREEID.ID_MIN, null);
            }
            else
            {
                foreach (ResourceBar resBar in bar.ResourceBars)
                {
                    resBar.SetTreeNode(TREEID.ID_MIN, null);
                }
            }
            bar.CorrectTreeNodeRelations();
            docDst.ActivityBars.Add(bar);
            foreach (ResourceBar rb in bar.ResourceBars)
            {
                docDst.ResourceBars.Add(rb);
            }
            KZCommand cmd = new KZCommand(docDst, false);
            cmd._AttachToTrees(bar, false);
        }

        /// <summary>
        /// Lets a subclass give a mode up front. UNKNOWN defers the choice to
        /// QueryGroupbarOverwriteOption at the first conflict.
        /// </summary>
        protected virtual GroupbarOverwriteMode GetGroupBarOverwriteOption()
        {
            return GroupbarOverwriteMode.UNKNOWN;
        }

        /// <summary>
        /// The default throws. If neither hook is overridden, a conflict with an existing group bar
        /// raises ArgumentException partway through AttachToTree, after earlier bars have already
        /// been added.
        /// </summary>
        protected internal virtual GroupbarOverwriteMode QueryGroupbarOverwriteOption()
        {
            throw new ArgumentException("GroupbarOverwriteMode is unknown");
        }

        private readonly KZDocument docDst;

        private readonly KZDocument docSrc;

        /// <summary>
        /// Keys are source nodes and values are destination nodes; the same instance is shared with
        /// nodePathCopyHelper.
        /// </summary>
        private IDictionary<KzTreeNode, KzTreeNode> nodeMap = new Dictionary<KzTreeNode, KzTreeNode>();

        private readonly List<UPString> addedResourceDefs = new List<UPString>();

        private readonly List<ActivityBar> added = new List<ActivityBar>();

        /// <summary>
        /// Created once. CopyAPath resets its Inserting switch before every use.
        /// </summary>
        private readonly NodePathCopyHelper nodePathCopyHelper;
    }
}
