/*
 * Creates KzTreeNode instances. Root creation and copying both obtain their node from the
 * overridable CreateTreeNode, so a subclass overriding it changes the node type all three methods
 * return.
 */
using System;
using System.Collections.Generic;

namespace Privozo.Network
{
    public class TreeNodeFactory
    {
        public virtual KzTreeNode CreateTreeNode() => new KzTreeNode();

        public virtual KzTreeNode CreateRootNode(TreeId treeId)
        {
            var treeNode = CreateTreeNode();
            treeNode.S_STATUS = NODESTATUS.WBSINFO_GROUPNODE;
            treeNode.MarkAsRoot(treeId);
            return treeNode;
        }

        public virtual KzTreeNode CreateCopy(KzTreeNode treeNode)
        {
            var treeCopy = CreateTreeNode();
            treeNode.CopyTo(treeCopy);
            return treeCopy;
        }
    }
}
