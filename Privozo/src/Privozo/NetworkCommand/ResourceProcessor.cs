/*
 * Edits the resource definition table A_RDEF directly: inserting at a position, deleting with
 * cascade to resource bars and A_AV, and renaming codes across bars, A_AV, A_RDEF and the resource
 * tree. Insert and delete finish by rebuilding the top level of the resource tree from A_RDEF
 * order. The rebuild keeps a trailing group node last and records the tree nodes it creates or
 * drops in two lists. Those lists are exposed to the caller.
 */
using System.Collections.Generic;
using System.Data;
using ZalriTra.KzTools.Document;

namespace Privozo.NetworkCommand
{
	/// <summary>
	/// リソース定義および関連の処理を行います。
	/// </summary>
	public class ResourceProcessor
	{
		#region フィールド

		/// <summary>
		/// Not checked for null; every method dereferences it.
		/// </summary>
		private readonly Privozo.Network.KZDocument doc;
		/// <summary>
		/// Nothing in this class clears these lists, so they accumulate across every rebuild made
		/// by one instance.
		/// </summary>
		private readonly List<Privozo.Network.KzTreeNode> added = new List<Privozo.Network.KzTreeNode>();
		private readonly List<Privozo.Network.KzTreeNode> removed = new List<Privozo.Network.KzTreeNode>();

		#endregion

		#region コンストラクタ

		/// <summary>
		/// ResourceProcessor を初期化します。
		/// </summary>
		/// <param name="doc">対象のドキュメント。</param>
		public ResourceProcessor(Privozo.Network.KZDocument doc)
		{
			this.doc = doc;
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// AddedNodes を取得します。
		/// </summary>
		public List<Privozo.Network.KzTreeNode> AddedNodes
		{
			// Returns the live list, not a copy.
			get
			{
				return added;
			}
		}

		/// <summary>
		/// RemovedNodes を取得します。
		/// </summary>
		public List<Privozo.Network.KzTreeNode> RemovedNodes
		{
			get
			{
				return removed;
			}
		}

		#endregion

		#region メソッド

		/// <summary>
		/// 新しいリソースを資源定義(A_RDEF)テーブルに追加して、それをツリー(TREE_R)に反映します。
		/// </summary>
		/// <param name="szNewCODE">新しいリソースコード。</param>
		/// <param name="szDescription">新しい説明。</param>
		/// <param name="iIndex">資源定義での挿入位置。-1 の場合は末尾に追加されます。</param>
		/// <param name="aggForce">統括係数。</param>
		/// <param name="note1">備考。</param>
		public DataRow InsertNewResourceMaster(Privozo.DataType.UPString szNewCODE, string szDescription, int iIndex = -1, int aggForce = 0, string note1="")
		{
			DataTable tbl = doc.KZDataSet.Tables["A_RDEF"];
			// Rejects the code before anything is inserted, so a duplicate leaves the table
			// unchanged.
			CheckResourceCodeConfliction(tbl, szNewCODE);
			// 資源定義テーブルに資源定義を追加する
			DataRow rowNew = InsertResourceDef(tbl, szNewCODE, szDescription, iIndex, aggForce, note1);

			// The rebuild creates a tree node for the new row at the matching position.
			MergeTREE_RFromA_RDEF();

			return rowNew;
		}

		// szNewCODE が既存と重複していないかを検査する
		private void CheckResourceCodeConfliction(DataTable tbl, Privozo.DataType.UPString szNewCODE)
		{
			foreach (DataRow row in tbl.Rows)
			{
				// A direct cast of the stored value, compared with the new code.
				if ((Privozo.DataType.UPString)row["CODE"] == szNewCODE)
				{
					throw new KZCommandException("InsertNewResource : " + (string)szNewCODE + " already exists.");
				}
			}
		}

		// 資源定義テーブルに資源定義を追加する
		private static DataRow InsertResourceDef(DataTable tbl, Privozo.DataType.UPString szNewCODE, string szDescription, int iIndex, int aggForce, string note1)
		{
			// The row is filled before insertion but belongs to the table only once added.
			DataRow rowNew = tbl.NewRow();
			rowNew["CODE"] = szNewCODE;
			rowNew["DES"] = szDescription;
			rowNew["AGG_FORCE"] = aggForce;
			rowNew["NOTE1"] = note1;
			// 挿入位置指定がないか範囲外の時は末尾に追加
			if ((iIndex < 0) || (iIndex >= tbl.Rows.Count))
			{
				tbl.Rows.Add(rowNew);
			}
			// 指定しているので追加と削除を使って指定位置に挿入する
			else
			{
				// The table has no positional insert, so the new row is appended, the rows from
				// the target position are re-appended as copies, and the originals are deleted.
				// Example: rows A, B, C with index 1: append X to get A, B, C, X; copy rows 1 and
				// 2 to get A, B, C, X, B', C'; remove at 1 twice to get A, X, B', C'.
				int iOldCount = tbl.Rows.Count;
				// 挿入位置を末尾として追加する
				tbl.Rows.Add(rowNew);
				// 挿入位置から(古い行数-1)まで末尾に再追加
				for (int i = iIndex; i < iOldCount; i++)
				{
					// Moved rows are replaced by new DataRow objects, so references held elsewhere
					// to the old B or C rows no longer belong to the table.
					tbl.Rows.Add(KZCommand.NewCopyOfDataRow(tbl, tbl.Rows[i]));
				}
				// 移動対象だった(古い行数-挿入位置)行を挿入位置から削除する
				for (int i = 0; i < iOldCount - iIndex; i++)
				{
					tbl.Rows.RemoveAt(iIndex);
				}
			}
			return rowNew;
		}

		/// <summary>
		/// 指定の資源定義を資源定義(A_RDEF)テーブルから削除して、それをツリー(TREE_R)に反映します。
		/// </summary>
		/// <param name="szCODEToRemove">削除する資源コード。</param>
		public void RemoveResourceMaster(Privozo.DataType.UPString szCODEToRemove)
		{
			// 資源バー情報
			for (int i = 0; i < doc.ResourceBars.Count;)
			{
				// The index advances only when a bar is kept, so a removal that shifts the list
				// does not skip the next bar.
				Privozo.Network.ResourceBar oResourceBar = doc.ResourceBars[i];
				if (oResourceBar.S_RES_CODE == szCODEToRemove)
				{
					// A new command object is created for each removed bar.
					new KZCommand(doc, false).RemoveResourceBar(oResourceBar);
				}
				else
				{
					i++;
				}
			}
			// 担当者情報
			DataTable tbl = doc.KZDataSet.Tables["A_AV"];
			for (int i = 0; i < tbl.Rows.Count;)
			{
				// Same in-place deletion pattern for the A_AV rows that use the code.
				if ((Privozo.DataType.UPString)tbl.Rows[i]["S_CODE"] == szCODEToRemove)
				{
					tbl.Rows.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			// 資源定義情報
			tbl = doc.KZDataSet.Tables["A_RDEF"];
			for (int i = 0; i < tbl.Rows.Count;)
			{
				if ((Privozo.DataType.UPString)tbl.Rows[i]["CODE"] == szCODEToRemove)
				{
					tbl.Rows.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}

			// Rebuilds the tree so the deleted code's node moves to RemovedNodes.
			MergeTREE_RFromA_RDEF();
		}

		/// <summary>
		/// リソースコードを変更します。
		/// </summary>
		/// <param name="mapOldCODEToNewCODE">旧リソースコードと新リソースコードのマップ。</param>
		public void ChangeResourceCodeOfResourceMaster(Dictionary<Privozo.DataType.UPString, Privozo.DataType.UPString> mapOldCODEToNewCODE)
		{
			// 不正な引数指定が無いか？
			Dictionary<Privozo.DataType.UPString, bool> oExistingCodes = new Dictionary<Privozo.DataType.UPString, bool>();
			DataTable tbl = doc.KZDataSet.Tables["A_RDEF"];
			for (int i = 0; i < tbl.Rows.Count; i++)
			{
				try
				{
					// A duplicate code already in A_RDEF makes Add throw, which is reported as a
					// broken table.
					oExistingCodes.Add(Privozo.DataType.KZConvert.ToUPString(tbl.Rows[i]["CODE"]), true);
				}
				catch
				{
					throw new KZCommandException("ChangeResourceCode : The existing resource master(A_RDEF) is broken.");
				}
			}
			foreach (Privozo.DataType.UPString szOldCODE in mapOldCODEToNewCODE.Keys)
			{
				// Old codes are taken out of the set before new codes go in, so swaps are allowed.
				// Example: with codes A, B, C, the map {A:B, B:A} leaves C; adding B and then A
				// succeeds.
				if (!oExistingCodes.Remove(szOldCODE))
				{
					throw new KZCommandException("ChangeResourceCode : The undefined resource code is about to change. (Code = " + szOldCODE.ToString() + ")");
				}
			}
			foreach (Privozo.DataType.UPString szNewCODE in mapOldCODEToNewCODE.Values)
			{	// すでに存在している資源コードへの切り替えを指定していないか？
				try
				{
					// Fails if a new code is still in use or appears twice among the new codes.
					// Example: with codes A, B, C, the map {A:B} leaves B, C, so B is rejected.
					oExistingCodes.Add(szNewCODE, true);
				}
				catch
				{
					throw new KZCommandException("ChangeResourceCode : The existing resource code is about to define. (Code = " + szNewCODE.ToString() + ")");
				}
			}

			// 資源バー情報
			for (int i = 0; i < doc.ResourceBars.Count; i++)
			{
				Privozo.Network.ResourceBar oResourceBar = doc.ResourceBars[i];
				// Each bar is looked up once, so swapped codes do not chain.
				if (mapOldCODEToNewCODE.ContainsKey(oResourceBar.S_RES_CODE))
				{
					oResourceBar.S_RES_CODE = mapOldCODEToNewCODE[oResourceBar.S_RES_CODE];
				}
			}
			// 担当者情報
			tbl = doc.KZDataSet.Tables["A_AV"];
			for (int i = 0; i < tbl.Rows.Count; i++)
			{
				if (mapOldCODEToNewCODE.ContainsKey(Privozo.DataType.KZConvert.ToUPString(tbl.Rows[i]["S_CODE"])))
				{
					// The lookup is repeated on the current value before it is overwritten.
					tbl.Rows[i]["S_CODE"] = mapOldCODEToNewCODE[Privozo.DataType.KZConvert.ToUPString(tbl.Rows[i]["S_CODE"])];
				}
			}
			// 資源定義情報
			tbl = doc.KZDataSet.Tables["A_RDEF"];
			for (int i = 0; i < tbl.Rows.Count; i++)
			{
				if (mapOldCODEToNewCODE.ContainsKey(Privozo.DataType.KZConvert.ToUPString(tbl.Rows[i]["CODE"])))
				{
					tbl.Rows[i]["CODE"] = mapOldCODEToNewCODE[Privozo.DataType.KZConvert.ToUPString(tbl.Rows[i]["CODE"])];
				}
			}
			// ツリー情報
			Privozo.Network.KzTreeNode oRootNode = doc.RootNodes[(int)Privozo.Network.TreeId.Resource];
			Privozo.Network.KzTreeNode oNode = oRootNode;
			KZCommand.NODEPOSITION oPos = new KZCommand.NODEPOSITION();
			// FirstNode and NextNode walk the resource tree through oPos, so codes on nodes below
			// the root's direct children are renamed as well.
			if ((oNode = KZCommand.FirstNode(oNode, -1, ref oPos)) != null)
			{
				do
				{
					if (mapOldCODEToNewCODE.ContainsKey(oNode.S_CODE))
					{
						oNode.S_CODE = mapOldCODEToNewCODE[oNode.S_CODE];
					}
				} while ((oNode = KZCommand.NextNode(ref oPos)) != null);
			}
		}

		/// <summary>
		/// 資源定義(A_RDEF)テーブルの順序情報をもとに、ツリー(TREE_R)を更新します。
		/// </summary>
		public void MergeTREE_RFromA_RDEF()
		{
			DataTable tbl = doc.KZDataSet.Tables["A_RDEF"];
			Privozo.Network.KzTreeNode root = doc.RootNodes[(int)Privozo.Network.TreeId.Resource];
			// An empty root gets an unsorted group node, so the root always has a last node to
			// keep at the end.
			if (!root.HasChild)
			{
				AddUnsortedNode(root, doc.TreeNodeFactory);
			}
			Dictionary<Privozo.DataType.UPString, int> map = MakeResourceMap(tbl);
			// The order table must be built from the current children before ClearNodes discards
			// them.
			Privozo.Network.KzTreeNode[] nodeOrder = MakeNodeOrderTable(root, tbl, map);
			root.ClearNodes();
			AddNodes(root, tbl, nodeOrder);

			KZCommand._EnsureNodes(doc, Privozo.Network.TreeId.Resource);
		}

		#endregion

		#region 内部処理

		private void AddNodes(Privozo.Network.KzTreeNode root, DataTable tbl, Privozo.Network.KzTreeNode[] nodeOrder)
		{
			// A null slot means no existing node had that row's code, so a new node is made from
			// the row at the same index. The last slot never reads a row, because it always holds
			// the root's last node.
			for (int i = 0; i < nodeOrder.Length; i++)
			{
				Privozo.Network.KzTreeNode node = nodeOrder[i];
				if (node != null)
				{
					root.AddNode(node);
				}
				else
				{
					DataRow row = tbl.Rows[i];
					Privozo.Network.KzTreeNode neoNode = CreateNewNode(row);
					root.AddNode(neoNode);
				}
			}
		}

		private Privozo.Network.KzTreeNode CreateNewNode(DataRow row)
		{
			// The node's description and its displayed text both come from DES.
			Privozo.DataType.UPString code = Privozo.DataType.KZConvert.ToUPString(row["CODE"]);
			string name = (string)Privozo.DataType.KZConvert.To(typeof(string), row["DES"]);
			Privozo.Network.KzTreeNode neoNode = doc.CreateTreeNode();
			neoNode.S_CODE = code;
			neoNode.S_DES = name;
			neoNode.Text = name;
			AddedNodes.Add(neoNode);
			return neoNode;
		}

		private Privozo.Network.KzTreeNode[] MakeNodeOrderTable(Privozo.Network.KzTreeNode root, DataTable tbl, IDictionary<Privozo.DataType.UPString, int> map)
		{
			// One slot per A_RDEF row plus a final slot for the root's last node. Example: rows A,
			// B, C and children B, X, U give slots [null, B, null, U]; X goes to RemovedNodes, and
			// A and C are created later.
			Privozo.Network.KzTreeNode[] nodeOrder = new Privozo.Network.KzTreeNode[tbl.Rows.Count + 1];
			// The last child is skipped here and placed in the final slot.
			for (int i = 0; i < root.NodesCount - 1; i++)
			{
				Privozo.Network.KzTreeNode node = root.Nodes[i];
				Privozo.DataType.UPString code = node.S_CODE;
				if (map.ContainsKey(code))
				{
					int r = map[code];
					// If two children share a code, the later one overwrites the slot and the
					// earlier one is dropped without being recorded.
					nodeOrder[r] = node;
				}
				else
				{
					RemovedNodes.Add(node);
				}
			}
			nodeOrder[tbl.Rows.Count] = root.LastNode;
			return nodeOrder;
		}

		private static Dictionary<Privozo.DataType.UPString, int> MakeResourceMap(DataTable tbl)
		{
			Dictionary<Privozo.DataType.UPString, int> map = new Dictionary<Privozo.DataType.UPString, int>();
			for (int i = 0; i < tbl.Rows.Count; i++)
			{
				Privozo.DataType.UPString code = Privozo.DataType.KZConvert.ToUPString(tbl.Rows[i]["CODE"]);
				// Add throws on a duplicate code, which stops the rebuild before the tree is
				// cleared.
				map.Add(code, i);
			}
			return map;
		}

		private static void AddUnsortedNode(Privozo.Network.KzTreeNode root, Privozo.Network.TreeNodeFactory treeNodeFactory)
		{
			Privozo.Network.KzTreeNode node = treeNodeFactory.CreateTreeNode();
			// Marked as a group node hidden in the bar chart; it has no code, so it never matches
			// an A_RDEF row.
			node.S_STATUS = Privozo.Network.NODESTATUS.WBSINFO_GROUPNODE | Privozo.Network.NODESTATUS.WBSINFO_HIDE_IN_BARCHART;
			root.AddNode(node);
		}
		#endregion
	}
}
