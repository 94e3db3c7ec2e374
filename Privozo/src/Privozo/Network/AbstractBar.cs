using System;
using System.Linq;
using Privozo.DataType;

namespace Privozo.Network
{
    /// <summary>
    /// A more general abstraction of activity bar and resource bar. 
    /// It contains the common properties of activity bar and resource bar,
    /// therefore it can be placed in tree columns of resource bar and
    /// tree columns of activity bar (if arrow kzupdate doesn't have to have storedNodeID).
    /// It should actually present in kzroot package, but ZalriTra only needs it.
    /// </summary>
    public abstract class AbstractBar
    {
        /// <summary>
        /// public member exposed inside kzprocess.dll is only for easier performance
        /// caller outside kzprocess.dll should always use property StoredObjId
        /// </summary>
        public UPString S_STORED_OBJID;

        /// <summary>
        /// check the type of this bar
        /// </summary>
        public abstract bool IsActivityBar { get; }

        /// <summary>
        /// if this bar itself is an activity (not resource), return self;
        /// if this bar is a resource, return the referencing activity
        /// this result should always be meaningful
        /// </summary>
        /// <returns></returns>
        public abstract ActivityBar GetActivityBar();

        /// <summary>
        /// true if this bar "supports" the attaching of the specified tree
        /// 
        /// NOTE:  about "supports" in the definition - all TASKBAR supports
        /// some trees (except the TREECODE) and WORK/MILESTONE supports all
        /// three trees.  The tree attaching method in KzTreeNode will check
        /// whether a node already has a bar; and the method call in this class
        /// checks whether this bar supports this tree.
        /// </summary>
        /// <param name="treeId"></param>
        /// <returns></returns>
        public abstract bool CanAttachToTreeNode(TreeId treeId);

        /// <summary>
        /// Convenience wrapper for CanAttachToTreeNode(TreeId) using TREEID enum.
        /// </summary>
        [Obsolete]
        public bool CanAttachToTreeNode(TREEID eTreeID)
        {
            // The obsolete overloads only convert TREEID with ToTreeId and forward the call, so
            // subclasses override just the TreeId versions.
            return CanAttachToTreeNode(eTreeID.ToTreeId());
        }

        /// <summary>
        /// find which node this bar attaches to in the specified tree
        /// </summary>
        /// <param name="treeId"></param>
        /// <returns></returns>
        public abstract KzTreeNode GetTreeNode(TreeId treeId);

        /// <summary>
        /// Convenience wrapper around GetTreeNode(TreeId) using TREEID enum.
        /// </summary>
        [Obsolete]
        public KzTreeNode GetTreeNode(TREEID eTreeId)
        {
            return GetTreeNode(eTreeId.ToTreeId());
        }

        /// <summary>
        /// declare that this bar now attaches to the specified tree on the specified node; returning null indicates detaching from the tree;
        /// all methods from KzTreeNode that attach bars to trees will call this method; callers outside KzTreeNode should use the methods
        /// in KzTreeNode (AppendBar, InsertBar, AppendBarBefore, etc.)
        /// </summary>
        /// <param name="treeId"></param>
        /// <param name="node"></param>
        public abstract void SetTreeNode(TreeId treeId, KzTreeNode node);

        /// <summary>
        /// Convenience wrapper around SetTreeNode(TreeId, KzTreeNode) using TREEID enum.
        /// </summary>
        [Obsolete]
        public void SetTreeNode(TREEID eTreeID, KzTreeNode node)
        {
            SetTreeNode(eTreeID.ToTreeId(), node);
        }

        /// <summary>
        /// A null or empty S_STORED_OBJID reads back as an empty string here. NetworkToDataSet
        /// treats both as missing and assigns a fresh ID.
        /// </summary>
        public string StoredObjId
        {
            get
            {
                return S_STORED_OBJID?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// These are defaults for bars of no special kind; subclasses override the ones that apply.
        /// </summary>
        public virtual bool IsMilestone { get { return false; } }
        public virtual bool IsGroupBar { get { return false; } }
        public virtual bool IsTaskBar { get { return false; } }
    }
}
