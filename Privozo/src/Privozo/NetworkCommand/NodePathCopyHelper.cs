/*
 * Pastes a path of source tree nodes under a destination group node, creating destination nodes or
 * reusing existing ones. Each source-to-destination pair is recorded in NodeMap and each new node
 * in Inserted. Copy validates the target, and CopyAndPaste then either puts every unmapped element
 * directly under the parent (milestone tree or unsorted group) or walks down level by level.
 * There, the Inserting flag decides whether Find may reuse a group with the same name.
 */
using System.Collections.Generic;
using Privozo.Network;

namespace Privozo.NetworkCommand
{
    /**
     * Helper class used by BarCopier to copy node paths from one tree
     * to another
     * 
     * It keeps a dictionary holding the mapping between source nodes
     * and target nodes.
     */
    internal class NodePathCopyHelper
    {
        /// <summary>
        /// Bound to the destination document; used to read tree IDs and to insert nodes flatly.
        /// </summary>
        private readonly KZCommand cmdDst;

        private readonly TreeNodeFactory _treeNodeFactory;

        public NodePathCopyHelper(KZDocument docDst, KZDocument docSrc)
        {
            this.cmdDst = new KZCommand(docDst, false);
            this._treeNodeFactory = docDst.TreeNodeFactory;
        }

        public IDictionary<KzTreeNode, KzTreeNode> NodeMap
        {
            get { return nodeMap; }
            set { nodeMap = value; }
        }

        /// <summary>
        /// Every destination node this helper created, in creation order; path elements matched to
        /// existing nodes are not listed.
        /// </summary>
        public IList<KzTreeNode> Inserted
        {
            get { return inserted; }
            set { inserted = value; }
        }

        // Used as a switch between inserting or merging-if-a-node-of-the-same-name-already-exists
        private bool inserting = true;
        public bool Inserting
        {
            get { return inserting; }
            set { inserting = value; }
        }

        /// <summary>
        /// Shared with BarCopier, which later reads the entries added here.
        /// </summary>
        private IDictionary<KzTreeNode, KzTreeNode> nodeMap = new Dictionary<KzTreeNode, KzTreeNode>();

        private IList<KzTreeNode> inserted = new List<KzTreeNode>();

        /// <summary>
        /// Validates the target, then pastes nodePath under nodeNewParent. With bCheckOnly true it
        /// only reports whether the paste would be accepted; otherwise an invalid parent throws
        /// KZCommandException. An empty path or a null parent returns false in either mode.
        /// </summary>
        public bool Copy(KzTreeNode nodeNewParent,
                                  int index,
                                  List<KzTreeNode> nodePath,
                                  bool bCheckOnly)
        {
            if (nodePath.Count == 0)
                return false;

            if (nodeNewParent == null)
                return false;

            TREEID idTreeDst = this.cmdDst.GetTreeID(nodeNewParent);

            if (!KZCommand.IsGroupNode(nodeNewParent))
            {
                if (bCheckOnly)
                    return false;

                throw new KZCommandException("_DOCSMergeCopyPath : The destination must be a group node.");
            }
            if (idTreeDst == TREEID.ID_MIN)
            {
                if (bCheckOnly)
                    return false;

                throw new KZCommandException("_DOCSMergeCopyPath : can not paste nodes into the resource tree.");
            }

            if (bCheckOnly)
                return true;

            CopyAndPaste(nodePath, nodeNewParent, idTreeDst, index);

            return true;
        }

        private void CopyAndPaste(List<KzTreeNode> nodePath,
            KzTreeNode nodeNewParent,
            TREEID eTreeIDDst,
            int iIndexOfInsert)
        {
            // The milestone tree and unsorted groups keep no hierarchy, so each path element goes
            // directly under the parent.
            if (eTreeIDDst == TREEID.ID_MS ||
                KZCommand.IsUnsortedGroupNode(nodeNewParent, false))
            {
                CopyFlatly(nodeNewParent, nodePath);
                return;
            }
            CopyHierarchically(nodeNewParent, nodePath, iIndexOfInsert);
        }

        private void CopyFlatly(KzTreeNode nodeNewParent,
            List<KzTreeNode> nodePath)
        {
            // Elements that are already mapped keep their node. Every other element gets a new
            // node from InsertNode, recorded in Inserted and in nodeMap.
            for (int i = 0; i < nodePath.Count; i++)
            {
                KzTreeNode src = nodePath[i];
                if (this.nodeMap.ContainsKey(src))
                    continue;

                cmdDst.InsertNode(nodeNewParent, -1, false, out KzTreeNode dst, false);
                this.inserted.Add(dst);
                this.nodeMap.Add(src, dst);
            }
        }

        private void CopyHierarchically(KzTreeNode nodeNewParent,
            List<KzTreeNode> nodePath,
            int iIndexOfInsert)
        {
            // Walks down the path: each step makes nodeNewParent the node for src, so the next
            // element goes beneath it.
            for (int i = 0; i < nodePath.Count; i++)
            {
                KzTreeNode src = nodePath[i];

                if (this.nodeMap.ContainsKey(src))
                {
                    nodeNewParent = this.nodeMap[src];
                    continue;
                }

                // At a root, an unsorted source group maps onto the root's last child, which is
                // the destination's unsorted group.
                if (nodeNewParent.Parent == null
                    && KZCommand.IsUnsortedGroupNode(src, false))
                {
                    nodeNewParent = nodeNewParent.LastNode;
                    this.nodeMap.Add(src, nodeNewParent);
                    continue;
                }

                // A root's last child is left out of searching and inserting, so new nodes stay in
                // front of it. Example: a root with 4 children gives childLimit 3, Find checks
                // indices 0 to 2, and a new node goes to position 3, ahead of the last child.
                int childLimit = (nodeNewParent.Parent == null) ?
                    nodeNewParent.NodesCount - 1 : nodeNewParent.NodesCount;

                int index = this.Find(src, nodeNewParent, childLimit);

                if (index >= 0)
                {
                    nodeNewParent = nodeNewParent.Nodes[index];
                    this.nodeMap.Add(src, nodeNewParent);
                    continue;
                }

                int pos = childLimit;
                // Only the first path element uses the caller's index, and only when it lies
                // within 0 to childLimit-1. For example, index 1 with limit 3 inserts at 1, while
                // -1 or 5 appends at 3.
                if (i == 0 && 0 <= iIndexOfInsert && iIndexOfInsert < pos)
                    pos = iIndexOfInsert;

                nodeNewParent = InsertNewNode(src, nodeNewParent, pos);

                this.nodeMap.Add(src, nodeNewParent);
            }
        }

        private KzTreeNode InsertNewNode(KzTreeNode node,
            KzTreeNode parent, int pos)
        {
            // The new node is built from the source node by the destination document's factory.
            KzTreeNode newNode = _treeNodeFactory.CreateCopy(node);
            parent.InsertNodeAt(pos, newNode);
            this.inserted.Add(newNode);
            return newNode;
        }

        private int Find(KzTreeNode SourceNode,
            KzTreeNode parent, int childLimit)
        {
            // Merging is off while Inserting is true, and only group nodes are ever merged.
            if (this.Inserting || !KZCommand.IsGroupNode(SourceNode))
                return -1;

            // find only group nodes
            for (int i = 0; i < childLimit; i++)
            {
                KzTreeNode group = parent.Nodes[i];
                if (!KZCommand.IsGroupNode(group))
                    continue;
                // Two groups match when their S_CODE values are equal; when both codes are empty,
                // equal S_DES values decide. The first match wins.
                if (group.S_CODE.IsEmpty() && SourceNode.S_CODE.IsEmpty())
                {
                    if (group.S_DES == SourceNode.S_DES)
                        return i;
                }
                else if (group.S_CODE == SourceNode.S_CODE)
                    return i;
            }
            return -1;
        }
    }
}
