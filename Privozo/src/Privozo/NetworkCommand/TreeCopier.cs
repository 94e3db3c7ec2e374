/*
 * Copies chosen source-document nodes into a destination document's tree, either merging them or
 * inserting them at a position. Each run first turns the copy-source entries into node paths held
 * in three lists: one-node root paths, subnode paths, and all paths together. InsertTree chooses
 * flat insertion for the ID_MS tree or an unsorted group parent, and path copying otherwise. Path
 * copying is passed to NodePathCopyHelper, which shares this object's source-to-copy node map. The
 * exception types carry the node and bar involved.
 */
using System;
using System.Collections.Generic;
using Privozo.Network;

namespace Privozo.NetworkCommand
{
    #region Exception Classes
    /// <summary>
    /// KZコマンド固有の例外クラス
    /// </summary>
    public class KZCommandException : Exception
    {
        /// <summary>
        /// Node and Bar are set only by the three-argument constructor; the message-only
        /// constructor leaves both null.
        /// </summary>
        public KzTreeNode Node { get; private set; }
        public ActivityBar Bar { get; private set; }

        public KZCommandException(string message) : base(message) { }

        public KZCommandException(string message, KzTreeNode node, ActivityBar bar) : base(message)
        {
            this.Node = node;
            this.Bar = bar;
        }
    }

    /// <summary>
    /// 一つのグループに対するグループバーが複数存在する場合に発生する例外
    /// </summary>
    public class MultipleGroupBarsException : KZCommandException
    {
        public MultipleGroupBarsException(string message, KzTreeNode node, ActivityBar bar) : base(message, node, bar) { }
    }

    /// <summary>
    /// グループバーが不正な位置に配置されている場合に発生する例外
    /// </summary>
    public class MisplacedGroupBarException : KZCommandException
    {
        public MisplacedGroupBarException(string message, KzTreeNode node, ActivityBar bar) : base(message, node, bar) { }
    }
    #endregion

    public class TreeCopier
    {
        private readonly KZDocument docDst;
        private readonly KZDocument docSrc;
        private readonly TreeNodeFactory _treeNodeFactory;
        private readonly NodePathCopyHelper nodePathCopyHelper;

        public IDictionary<KzTreeNode, KzTreeNode> NodeMap
        {
            get { return nodeMap; } 
            // The same dictionary is also given to the helper, so both keep reading and writing
            // one map; assigning the field directly would leave the helper on the old one.
            set
            {
                nodeMap = value;
                nodePathCopyHelper.NodeMap = value;
            }
        }
        public IList<KzTreeNode> Inserted { get { return nodePathCopyHelper.Inserted; } }

        private IDictionary<KzTreeNode, KzTreeNode> nodeMap = new Dictionary<KzTreeNode, KzTreeNode>();
        /// <summary>
        /// MakePathList only appends to these lists, and arrayPathAll holds the same list instances
        /// as the other two.
        /// </summary>
        private readonly List<List<KzTreeNode>> arrayPathAll = new List<List<KzTreeNode>>();
        private readonly List<List<KzTreeNode>> arrayPathRoots = new List<List<KzTreeNode>>();
        private readonly List<List<KzTreeNode>> arrayPathSubnodes = new List<List<KzTreeNode>>();

        public TreeCopier(KZDocument docDst, KZDocument docSrc)
        {
            this.docDst = docDst;
            this.docSrc = docSrc;
            this._treeNodeFactory = docDst.TreeNodeFactory;
            this.nodePathCopyHelper = new NodePathCopyHelper(docDst, docSrc);
            this.nodePathCopyHelper.NodeMap = this.nodeMap;  // ★ nodeMap を追跡する
        }

        public void MergeTree(KzTreeNode nodeNewParent, IEnumerable<KZCommand.COPY_SRCINFO> arrayCOPY_SRCINFO)
        {
            MakePathList(arrayCOPY_SRCINFO);

            // 第１段階　全部のOBS新規登録
            foreach (var path in arrayPathAll)
            {
                // Merging walks every path, roots and subnodes alike, with inserting false and
                // index -1.
                CopyAPath(nodeNewParent, false, -1, path);
            }
        }

        public void InsertTree(KzTreeNode nodeNewParent, int iIndexOfInsert, IEnumerable<KZCommand.COPY_SRCINFO> arrayCOPY_SRCINFO)
        {
            MakePathList(arrayCOPY_SRCINFO);
            // A parent whose root is not one of the document's roots yields COUNT, which leads to
            // hierarchical copying unless the parent is an unsorted group.
            var destTreeId = FindDestinationTreeId(docDst, nodeNewParent);
            if (destTreeId == TREEID.ID_MS || KZCommand.IsUnsortedGroupNode(nodeNewParent, false))
                CopyFlatly(nodeNewParent, iIndexOfInsert);
            else
                CopyTreeHierachically(nodeNewParent, iIndexOfInsert);
        }

        private void CopyFlatly(KzTreeNode nodeNewParent, int iIndexOfInsert)
        {
            // WBSの場合、そのまま貼り付けると大混乱になる為、一時的に傍系ノードも全てトップの傍系化
            foreach (var path in arrayPathAll)
            {
                // Only the last node of each path is copied, together with the nodes MakeCopy
                // walks from it; for path [A, B], only B's part is copied.
                List<KzTreeNode> nodeToInsert = MakeCopy(path[path.Count - 1]);  // 最後のノード
                // An out-of-range index means append, and the index advances per inserted node to
                // keep order: with 3 children and index 7, copies go to 3, 4, 5.
                if (iIndexOfInsert < 0 || iIndexOfInsert > nodeNewParent.NodesCount)
                    iIndexOfInsert = nodeNewParent.NodesCount;
                foreach (KzTreeNode node in nodeToInsert)
                {
                    node.S_STATUS &= ~NODESTATUS.WBSINFO_SYSTEM0001; // 傍系が一時的にトップの傍系になる。
                    nodeNewParent.InsertNodeAt(iIndexOfInsert++, node);
                }
            }
        }

        private void CopyTreeHierachically(KzTreeNode nodeNewParent, int index)
        {
            // 複数の挿入位置を指定でき、親集計から見て兄弟分子でもあるノードの作成
            foreach (var path in arrayPathRoots)
            {
                //挿入インデックス再計算
                if (nodeNewParent.Parent == null)
                {
                    // A root parent clamps to NodesCount - 1 rather than the end: with 4 children,
                    // index -1 becomes 3, while a non-root parent would use 4.
                    if (index < 0 || index > nodeNewParent.NodesCount - 1)
                        index = nodeNewParent.NodesCount - 1;
                }
                else
                {
                    if (index < 0 || index > nodeNewParent.NodesCount)
                        index = nodeNewParent.NodesCount;
                }
                // Post-increment places successive root paths one after another.
                CopyAPath(nodeNewParent, true, index++, path);
            }

            // 傍系分子の場合
            foreach (var path in arrayPathSubnodes)
            {
                // Subnode paths get -1, so the helper chooses their position.
                CopyAPath(nodeNewParent, true, -1, path);
            }
        }

        /// <summary>
        /// 子ノードまでコピー作成
        /// </summary>
        private List<KzTreeNode> MakeCopy(KzTreeNode sourceNode)
        {
            List<KzTreeNode> arrayNodesNew = new List<KzTreeNode>();

            //子ノードまでコピー作成
            KZCommand.NODEPOSITION pos = default(KZCommand.NODEPOSITION);
            for (KzTreeNode srcNode = KZCommand.FirstNode(sourceNode, 1, true, ref pos);
                srcNode != null;
                srcNode = KZCommand.NextNode(ref pos))
            {
                // A source node already in nodeMap keeps its earlier copy and is left out of the
                // returned list, so a node reached from two paths is inserted once.
                if (!nodeMap.ContainsKey(srcNode)) // 重複チェック
                {
                    KzTreeNode newNode = _treeNodeFactory.CreateCopy(srcNode);
                    arrayNodesNew.Add(newNode);
                    nodeMap.Add(srcNode, newNode);
                }
            }
            return arrayNodesNew;
        }

        /// <summary>
        /// ノードパスのリストを作成して、コピー対象ノードを特定してフラグ設定
        /// </summary>
        private void MakePathList(IEnumerable<KZCommand.COPY_SRCINFO> arrayCOPY_SRCINFO)
        {
            foreach (var copySrc in arrayCOPY_SRCINFO)
            {
                // Each source starts a one-node path added to both the root list and the full
                // list.
                List<KzTreeNode> path = new List<KzTreeNode> { copySrc.nodeSource };
                arrayPathRoots.Add(path);
                arrayPathAll.Add(path);

                var pos = default(KZCommand.NODEPOSITION);
                //傍系ノードの整理　頂点ノードは別
                for (KzTreeNode node = KZCommand.FirstNode(copySrc.nodeSource, copySrc.iDepth - 1, true, ref pos);
                     node != null;
                     node = KZCommand.NextNode(ref pos))
                {
                    // With bCopyOnlyNodesOfBars set, only nodes with at least one abstract bar get
                    // a path; otherwise every node the walk yields does.
                    if (!copySrc.bCopyOnlyNodesOfBars || node.AbstractBars.Count != 0)
                    {
                        // 親からずっと傍系なので子部分から見ると新参者のノード
                        List<KzTreeNode> pathSubnode = KZCommand._DOCSGetReferenceNodePath(node, copySrc.nodeSource.Parent);
                        arrayPathSubnodes.Add(pathSubnode);
                        arrayPathAll.Add(pathSubnode);
                    }
                }
            }
        }

        /// <summary>
        /// あるノードとそのチェインを コピー（作成、参照、配置）する
        /// </summary>
        /// <param name="inserting">true なら挿入（すでに存在する nodeKzIDs を参考に）</param>
        private bool CopyAPath(KzTreeNode nodeNewParent, bool inserting, int iIndexOfInsert, List<KzTreeNode> pathRelativeNodePathSrc)
        {
            // The helper keeps Inserting between calls, so it is set again before every Copy.
            nodePathCopyHelper.Inserting = inserting;
            return nodePathCopyHelper.Copy(nodeNewParent, iIndexOfInsert, pathRelativeNodePathSrc, false);
        }


        /// <summary>
        /// 挿入先の 系図ID を探して返す
        /// </summary>
        private static TREEID FindDestinationTreeId(KZDocument docDst, KzTreeNode nodeNewParent)
        {
            KzTreeNode nodeRootOfTheTree;

            // Climbs to the topmost ancestor so it can be compared with the document's root nodes.
            nodeRootOfTheTree = nodeNewParent;
            while (nodeRootOfTheTree.Parent != null) nodeRootOfTheTree = nodeRootOfTheTree.Parent;

            // Checks roots ID_MIN through ID_MS inclusive and returns COUNT if none match.
            for (int iTreeID = (int)TREEID.ID_MIN; iTreeID <= (int)TREEID.ID_MS; iTreeID++)
            {
                if (docDst.RootNodes[iTreeID] == nodeRootOfTheTree)
                {
                    return (TREEID)iTreeID;
                }
            }
            return TREEID.COUNT;
        }
    }
}
