/*
 * Rebuilds a KZDocument's in-memory network from its dataset. Execute first repairs the RDEF and
 * WPNDEF definition tables by dropping null or repeated codes and adding codes used elsewhere but
 * never defined. It then converts activity rows, resource rows and constraint rows into bars and
 * constraints, sharing two maps from stored object id to bar. For each tree it builds the node
 * hierarchy from the tree table, applies node rows and links bars to nodes through the REL table.
 * Finally KZCommand attaches activities to the trees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Constraint = Privozo.Network.Constraint;
using Privozo.DataType;
using Privozo.Network;

namespace Privozo.NetworkCommand.Helper;

public class DataSetToNetwork
{
    /// <summary>
    /// Steps depend on earlier ones. A resource row is kept only when its activity id is already in
    /// the activity map. Relations can only reach bars and nodes that already exist, and
    /// _AttachToTrees runs after every tree is loaded. sanityCheckDisabled is used only by being
    /// passed to _AttachToTrees.
    /// </summary>
    public static void Execute(KZDocument doc, bool sanityCheckDisabled = false)
    {
        //　基本設定：アクティビティ・マイルストーン・リソースの識別文字型定義
        _EnsureRDEF(doc.KZDataSet);
        //　基本設定：ワークパッケージの識別文字型定義
        _EnsureWPNDEF(doc.KZDataSet);

        //　アクティビティとリソースのバーを作成する
        Dictionary<UPString, ActivityBar> mapOBJIDToActivityBar = new Dictionary<UPString, ActivityBar>();
        // Both maps start empty and are handed to every ConvertFrom call. Later steps, across all
        // trees, look bars up in them by stored object id.
        Dictionary<UPString, ResourceBar> mapOBJIDToResourceBar = new Dictionary<UPString, ResourceBar>();
        _CreateActivityBars(doc, mapOBJIDToActivityBar, mapOBJIDToResourceBar);
        _CreateResourceBars(doc, mapOBJIDToActivityBar, mapOBJIDToResourceBar);

        //　先行リンクを作る。
        _CreateConstraints(doc, mapOBJIDToActivityBar, mapOBJIDToResourceBar);

        //　ツリー構造を読み込む。読み込んだあとは抜けがあるかもしれないのでチェックする。
        foreach (TreeId id in KZDocument.TreeIds)
        {
            // ツリー構造を作る。
            Dictionary<UPString, KzTreeNode> mapNodeidToTreeNode = new Dictionary<UPString, KzTreeNode>();
            // A fresh node map is made per tree, so node ids only need to be unique within one
            // tree. The (TREEID) cast converts by underlying value, so TreeId and TREEID must
            // match number for number.
            _CreateTrees((TREEID)id, doc, mapNodeidToTreeNode);

            //　ツリー構造にノード情報をコンバートする。
            _LoadNODEX((TREEID)id, doc, mapNodeidToTreeNode);

            //　読み込んだあとは抜けがあるかもしれないのでチェック
            KZCommand._EnsureNodes(doc, id);

            //　アクティビティ・リソース、バーごとに、ツリーに接続
            _LoadRELX((TREEID)id, doc, mapOBJIDToActivityBar, mapOBJIDToResourceBar, mapNodeidToTreeNode);
        }

        //　ワークパッケージをアサインする
        KZCommand cmd = new KZCommand(doc);
        foreach (ActivityBar ab in doc.ActivityBars)
        {
            // Only activity bars are passed here; resource bars are attached only through
            // _LoadRELX.
            cmd._AttachToTrees(ab, sanityCheckDisabled);
        }

        cmd.SetTextOfTreeNodeFromS_DESOfNodeTag();
    }

    /**
    *	kv3.0 data set のRDEFのチェック。
    **/
    private static void _EnsureRDEF(DataSet kzds)
    {

        // Works as a set of codes already kept; only ContainsKey and Add are used, so the bool
        // values are never read.
        Dictionary<UPString, bool> hashListRDEF = new Dictionary<UPString, bool>();

        // RDEF検査開始
        DataTable dtblRDEF = kzds.Tables["A_RDEF"];
        // The index advances only when a row is kept, because RemoveAt shifts the next row into
        // slot i. Codes [A, null, A, B] become [A, B]: A is kept, null is removed, the second A is
        // removed as a repeat, and B is kept.
        for (int i = 0; i < dtblRDEF.Rows.Count;)
        {
            if (Convert.IsDBNull(dtblRDEF.Rows[i]["CODE"]))
            {
                // コードがNULLのものはゴミ
                dtblRDEF.Rows.RemoveAt(i);
            }
            else if (hashListRDEF.ContainsKey(KZConvert.ToUPString(dtblRDEF.Rows[i]["CODE"])))
            {
                // すでにリストにあるものは重複情報なのでゴミと見なし削除する
                dtblRDEF.Rows.RemoveAt(i);
            }
            else
            {
                // 有効なものはチェックリストに登録
                hashListRDEF.Add(KZConvert.ToUPString(dtblRDEF.Rows[i]["CODE"]), true);
                i++;
            }
        }
        // リソース検査開始、ローカルリソースのリソースコードを補完する
        foreach (DataRow row in kzds.Tables["A_R"].Rows)
        {
            // Each missing resource code gets exactly one new A_RDEF row. If three A_R rows share
            // code X and X is undefined, only the first adds a row and the other two find X in the
            // set.
            if (!hashListRDEF.ContainsKey(KZConvert.ToUPString(row["S_RES_CODE"])))
            {
                // あるべき識別文字がなかった場合
                hashListRDEF.Add(KZConvert.ToUPString(row["S_RES_CODE"]), true);
                // リソース識別文字を補完する
                DataRow newrow = kzds.Tables["A_RDEF"].NewRow();
                newrow["CODE"] = row["S_RES_CODE"];
                kzds.Tables["A_RDEF"].Rows.Add(newrow);
            }
        }
    }

    private static void _EnsureWPNDEF(DataSet kzds)
    {

        // A set of work package numbers already defined, keyed by int; its values are never read.
        Dictionary<int, bool> hashListWPNDEF = new Dictionary<int, bool>();

        // WPNDEF検査開始
        DataTable dtblWPNDEF = kzds.Tables["A_WPNDEF"];
        // Same compaction as for A_RDEF: null or repeated WNUM rows are removed in place, and i
        // moves only past kept rows.
        for (int i = 0; i < dtblWPNDEF.Rows.Count;)
        {
            if (Convert.IsDBNull(dtblWPNDEF.Rows[i]["WNUM"]))
            {
                // コードがNULLのものはゴミ
                dtblWPNDEF.Rows.RemoveAt(i);
            }
            else if (hashListWPNDEF.ContainsKey(KZConvert.To<int>(dtblWPNDEF.Rows[i]["WNUM"])))
            {
                // すでにリストにあるものは重複情報なのでゴミと見なし削除する
                dtblWPNDEF.Rows.RemoveAt(i);
            }
            else
            {
                // 有効なものはチェックリストに登録
                hashListWPNDEF.Add(KZConvert.To<int>(dtblWPNDEF.Rows[i]["WNUM"]), true);
                i++;
            }
        }
        // WPN検査開始、リソースバーのワークパッケージを補完する
        foreach (DataRow row in kzds.Tables["A_WPN"].Rows)
        {
            // A DBNull number names no work package and is skipped.
            if (!Convert.IsDBNull(row["WNUM"]) && !hashListWPNDEF.ContainsKey(KZConvert.To<int>(row["WNUM"])))
            {
                // あるべき識別文字がなかった場合
                hashListWPNDEF.Add(KZConvert.To<int>(row["WNUM"]), true);
                // ワークパッケージ定義を補完する
                DataRow newrow = kzds.Tables["A_WPNDEF"].NewRow();
                newrow["WNUM"] = row["WNUM"];
                // The description is just the number as text, so WNUM 7 gets WDES "7".
                newrow["WDES"] = row["WNUM"].ToString();
                kzds.Tables["A_WPNDEF"].Rows.Add(newrow);
            }
        }
        // A検査開始、アクティビティバーのワークパッケージを補完する
        foreach (DataRow row in kzds.Tables["A_A"].Rows)
        {
            // A_A numbers are checked against the same set, so a number used in both A_WPN and A_A
            // gains only one definition.
            if (!Convert.IsDBNull(row["S_WPN"]) && !hashListWPNDEF.ContainsKey(KZConvert.To<int>(row["S_WPN"])))
            {
                // あるべき識別文字がなかった場合
                hashListWPNDEF.Add(KZConvert.To<int>(row["S_WPN"]), true);
                // ワークパッケージ定義を補完する
                DataRow newrow = kzds.Tables["A_WPNDEF"].NewRow();
                newrow["WNUM"] = row["S_WPN"];
                newrow["WDES"] = row["S_WPN"].ToString();
                kzds.Tables["A_WPNDEF"].Rows.Add(newrow);
            }
        }
    }

    private static void _CreateActivityBars(KZDocument doc, Dictionary<UPString, ActivityBar> mapOBJIDToActivityBar, Dictionary<UPString, ResourceBar> mapOBJIDToResourceBar)
    {
        // The list is rebuilt from scratch, and a bar whose ConvertFrom returns false is simply
        // dropped.
        doc.ActivityBars.Clear();
        foreach (DataRow aRow in doc.KZDataSet.Tables["A_A"].Rows)
        {
            ActivityBar ab = doc.CreateActivityBar();
            if (ab.ConvertFrom(aRow, mapOBJIDToActivityBar, mapOBJIDToResourceBar))
            {
                doc.ActivityBars.Add(ab);
            }
        }
    }
    private static void _CreateResourceBars(KZDocument doc, Dictionary<UPString, ActivityBar> mapOBJIDToActivityBar, Dictionary<UPString, ResourceBar> mapOBJIDToResourceBar)
    {

        doc.ResourceBars.Clear();

        foreach (DataRow aRow in doc.KZDataSet.Tables["A_R"].Rows)
        {
            // A resource row is skipped when its activity id is empty, names no converted
            // activity, or its own id is empty.
            UPString storedObjidA = (UPString)KZConvert.To(typeof(UPString), aRow["S_STORED_OBJID_A"]);
            if (storedObjidA == null || storedObjidA.Length == 0) continue;
            if (!mapOBJIDToActivityBar.ContainsKey(storedObjidA))
            {
                continue;
            }

            UPString storedObjidR = (UPString)KZConvert.To(typeof(UPString), aRow["S_STORED_OBJID"]);
            if (storedObjidR == null || storedObjidR.Length == 0) continue;
            // An id already used by any activity or resource is skipped, so the first row with a
            // given id wins.
            if (mapOBJIDToActivityBar.ContainsKey(storedObjidR) || mapOBJIDToResourceBar.ContainsKey(storedObjidR)) continue;

            ActivityBar ab = mapOBJIDToActivityBar[storedObjidA];
            // The bar is inserted into its activity before conversion, so a failed conversion must
            // take it out again. Otherwise a half-built bar would stay in the activity's list.
            ResourceBar rb = ab.InsertResourceBar(-1);
            if (rb.ConvertFrom(aRow, mapOBJIDToActivityBar, mapOBJIDToResourceBar))
            {
                doc.ResourceBars.Add(rb);
            }
            else
            {
                ab.ResourceBars.Remove(rb);
            }
        }
    }

    private static void _CreateConstraints(KZDocument doc, Dictionary<UPString, ActivityBar> mapOBJIDToActivityBar, 
        Dictionary<UPString, ResourceBar> mapOBJIDToResourceBar)
    {

        // Constraints follow the same pattern as activities: the list is cleared, and only rows
        // whose ConvertFrom returns true are kept.
        doc.Constraints.Clear();
        foreach (DataRow aRow in doc.KZDataSet.Tables["A_C"].Rows)
        {
            Constraint cons = doc.CreateConstraint();
            if (cons.ConvertFrom(aRow, mapOBJIDToActivityBar, mapOBJIDToResourceBar))
            {
                doc.Constraints.Add(cons);
            }
        }
    }

    private static void _CreateTrees(TREEID eTreeID, KZDocument doc, Dictionary<UPString, KzTreeNode> mapNODEIDToTreeNode)
    {
        // The root is picked by the tree's numeric value, so RootNodes must have an entry at each
        // TREEID value used.
        KzTreeNode root = doc.RootNodes[(int)eTreeID];

        // ツリーごとにデータセットの取得先が違うので切り替える必要がある
        string aTablename;
        // Each tree id maps to exactly one tree table, and ID_MIN reads A_TREER. Any other value
        // throws ConverterException.
        switch (eTreeID)
        {
            case TREEID.ID_MIN:
                aTablename = "A_TREER";
                break;
            case TREEID.ID_1:
                aTablename = "A_TREE1";
                break;
            case TREEID.ID_2:
                aTablename = "A_TREE2";
                break;
            case TREEID.ID_3:
                aTablename = "A_TREE3";
                break;
            case TREEID.ID_4:
                aTablename = "A_TREE4";
                break;
            case TREEID.ID_5:
                aTablename = "A_TREE5";
                break;
            case TREEID.ID_6:
                aTablename = "A_TREE6";
                break;
            case TREEID.ID_MS:
                aTablename = "A_TREEMS";
                break;
            default:
                throw new ConverterException("_CreateTrees : Unknown treeid.");
        }

        // Existing child nodes are dropped before rebuilding, so running Execute again does not
        // duplicate the hierarchy.
        root.ClearNodes();

        DataView DtblView = new DataView(doc.KZDataSet.Tables[aTablename]);
        // Rows are read by ascending RN, and a child is accepted only after its parent has been
        // created. If X (RN 1, no parent) and Y (RN 2, parent X) are given, Y goes under X; if Y
        // had RN 0 instead, it would be skipped.
        DtblView.Sort = "RN ASC";

        // foreachでまとめて管理してしまえるように
        foreach (DataRowView aRow in DtblView)
        {
            UPString storedParentNodeid = KZConvert.ToUPString(aRow.Row["S_PARENT_STORED_NODEID"]);    // 親ノード
            UPString storedNodeid = KZConvert.ToUPString(aRow.Row["S_STORED_NODEID"]);                 // 確保されるノードID

            // storedNodeidが読めない、もしくは重複している場合は飛ばす
            if (storedNodeid == null || storedNodeid.Length == 0 || mapNODEIDToTreeNode.ContainsKey(storedNodeid))
            {
                continue;
            }

            // A node whose parent is not yet in the map is skipped. Because it never enters the
            // map, every node beneath it is skipped as well.
            KzTreeNode parent;
            // 親ノードもしくは根、新たに確保したノードを検索
            if (storedParentNodeid == null || storedParentNodeid.Length == 0)
            {
                // 親がいない場合はrootが親
                parent = root;
            }
            else if (mapNODEIDToTreeNode.ContainsKey(storedParentNodeid))
            {
                // 親が読み込まれてれば拾ってきて親にする
                parent = mapNODEIDToTreeNode[storedParentNodeid];
            }
            else
            {
                // ここはきてはいけないかも
                continue;
            }

            // 新たにノードを作ってコンバート
            KzTreeNode child = doc.CreateTreeNode();
            // Only the two expand values are taken from the tree row; the node's other data comes
            // later from the node table in _LoadNODEX.
            child.S_EXPAND_NORM = KZConvert.To<int>(aRow.Row["S_EXPAND_NORM"]);
            child.S_EXPAND_TREE = KZConvert.To<int>(aRow.Row["S_EXPAND_TREE"]);

            // 新しいのを親に追加していく
            parent.AddNode(child);

            // すでに追加済みのものとしてリストに登録
            mapNODEIDToTreeNode.Add(storedNodeid, child);
        }
    }

    /// <summary>
    /// Applies node-table rows to nodes already built by _CreateTrees, using the same id-to-table
    /// pattern with an A_NODE* table name.
    /// </summary>
    private static void _LoadNODEX(TREEID eTreeID, KZDocument doc, Dictionary<UPString, KzTreeNode> mapNODEIDToTreeNode)
    {

        string aTablename;
        switch (eTreeID)
        {
            case TREEID.ID_MIN:
                aTablename = "A_NODER";
                break;
            case TREEID.ID_1:
                aTablename = "A_NODE1";
                break;
            case TREEID.ID_2:
                aTablename = "A_NODE2";
                break;
            case TREEID.ID_3:
                aTablename = "A_NODE3";
                break;
            case TREEID.ID_4:
                aTablename = "A_NODE4";
                break;
            case TREEID.ID_5:
                aTablename = "A_NODE5";
                break;
            case TREEID.ID_6:
                aTablename = "A_NODE6";
                break;
            case TREEID.ID_MS:
                aTablename = "A_NODEMS";
                break;
            default:
                throw new ConverterException("_CreateTrees : Unknown treeid.");
        }

        foreach (DataRow aRow in doc.KZDataSet.Tables[aTablename].Rows)
        {
            UPString storedNodeid = (UPString)KZConvert.To(typeof(UPString), aRow["S_STORED_NODEID"]);
            if (storedNodeid == null || storedNodeid.Length == 0) continue;
            // Rows for nodes not in the hierarchy are ignored. Several rows with one id are each
            // passed, in table order, to the same node's ConvertFrom.
            if (!mapNODEIDToTreeNode.ContainsKey(storedNodeid)) continue;


            mapNODEIDToTreeNode[storedNodeid].ConvertFrom(aRow);
        }
    }

    /// <summary>
    /// Links bars to nodes through the tree's A_REL* table. A row is used only when its node exists
    /// in this tree's map and its object id names a converted bar that accepts the node.
    /// </summary>
    private static void _LoadRELX(TREEID eTreeID, KZDocument doc, Dictionary<UPString, ActivityBar> mapOBJIDToActivityBar, Dictionary<UPString, ResourceBar> mapOBJIDToResourceBar, Dictionary<UPString, KzTreeNode> mapNODEIDToTreeNode)
    {

        string aTablename;
        switch (eTreeID)
        {
            case TREEID.ID_MIN:
                aTablename = "A_RELR";
                break;
            case TREEID.ID_1:
                aTablename = "A_REL1";
                break;
            case TREEID.ID_2:
                aTablename = "A_REL2";
                break;
            case TREEID.ID_3:
                aTablename = "A_REL3";
                break;
            case TREEID.ID_4:
                aTablename = "A_REL4";
                break;
            case TREEID.ID_5:
                aTablename = "A_REL5";
                break;
            case TREEID.ID_6:
                aTablename = "A_REL6";
                break;
            case TREEID.ID_MS:
                aTablename = "A_RELMS";
                break;
            default:
                throw new ConverterException("_CreateTrees : Unknown treeid.");
        }

        foreach (DataRow aRow in doc.KZDataSet.Tables[aTablename].Rows)
        {
            // アサインされているノードが読み込まれたデータセットで認識されている
            UPString storedNodeidOfRel = (UPString)KZConvert.To(typeof(UPString), aRow["S_STORED_NODEID"]);
            if (storedNodeidOfRel == null || storedNodeidOfRel.Length == 0) continue;
            if (!mapNODEIDToTreeNode.ContainsKey(storedNodeidOfRel)) continue;

            // 紐づけ先のノード
            KzTreeNode nodeOfRel = mapNODEIDToTreeNode[storedNodeidOfRel];

            UPString storedObjidOfRel = (UPString)KZConvert.To(typeof(UPString), aRow["S_STORED_OBJID"]);
            
            // 空っぽのやつは未作成扱い
            if (storedObjidOfRel == null || storedObjidOfRel.Length == 0) continue;

            // アサインしようとしてるやつの情報持ってる
            if (eTreeID == TREEID.ID_MIN)
            {
                // The resource tree accepts activity and resource bars, and the activity map is
                // checked first. An id found in neither map is skipped.
                AbstractBar bar; // ActivityBar、ResourceBarのベースクラス

                // ツリー番号 0 = ActivityかResourceからArrayに追加するしかないので、追加できるか確認して追加する
                if (mapOBJIDToActivityBar.ContainsKey(storedObjidOfRel))
                {
                    bar = mapOBJIDToActivityBar[storedObjidOfRel];
                } 
                else if (mapOBJIDToResourceBar.ContainsKey(storedObjidOfRel))
                {
                    bar = mapOBJIDToResourceBar[storedObjidOfRel];
                } else
                {
                    continue;
                }

                // SetTreeNode is called only when the bar reports it can attach to this tree;
                // otherwise the row is ignored.
                if (bar.CanAttachToTreeNode(eTreeID))
                {
                    bar.SetTreeNode(eTreeID, nodeOfRel);
                }
            }
            else
            {
                // ツリー番号 0 以外 = ActivityのArrayに追加するしかないので、追加できるか確認して追加する
                if (mapOBJIDToActivityBar.ContainsKey(storedObjidOfRel))
                {
                    // For every other tree only activity bars can be linked, so an id found only
                    // in the resource map is ignored here.
                    ActivityBar ab = mapOBJIDToActivityBar[storedObjidOfRel];
                    if (ab.CanAttachToTreeNode(eTreeID))
                    {
                        ab.SetTreeNode(eTreeID, nodeOfRel);
                    }
                }
            }
        }
    }
}
