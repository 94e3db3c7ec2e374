/*
 * Deletes bar-less child rows under a group node and wraps document save and load around a
 * KZCommand. The deletion can keep one empty row and can descend into subgroups. The save and load
 * helpers choose storage I/O from the path and delegate to the command.
 */
using System.Linq;

namespace Privozo.NetworkCommand
{
    /// <summary>
    /// 既存 <see cref="KZCommand"/> を拡張する静的メソッドをまとめる。
    /// </summary>
    public static class KzCommandExtensions
    {
        /// <summary>
        /// (親)グループノードにぶら下がるバーのないノードを消去します
        /// </summary>
        public static int EliminateEmptyRows(this KZCommand kzCommand, Privozo.Network.KzTreeNode parentNode, EliminateEmptyRowsOptions options = EliminateEmptyRowsOptions.None)
        {
            // A non-group parent has no rows to clean and returns 0, which also ends the
            // recursion.
            if (parentNode.IsGroupNode)
            {
                // ToLookup takes a snapshot, so removing nodes from parentNode below does not
                // disturb the loop; a missing key yields an empty sequence.
                var nodes = parentNode.Nodes.ToLookup(n => n.IsGroupNode || n.AbstractBars.Count > 0);       // 下位に要素あり/なしでまずふるい分ける
                var removedCount = 0;                                                                       // 消えた数
                var emptyRowsToKeep = 0;
                // オプションに応じて、要素の無い行を1行だけ残す
                // AtLeastAnyOneRowオプションの場合はバーのあるノードが、AtLeastAnyOneNodeオプションの場合は要素のあるノードが１個でもあれば残さない
                if (options.HasFlag(EliminateEmptyRowsOptions.AtLeastAnyOneRow))
                {
                    // AtLeastAnyOneRow takes precedence and counts only bars. Example: children A
                    // and B are empty and C is a group without bars; one row is kept, so B is
                    // removed and A stays, while AtLeastAnyOneNode would remove both.
                    emptyRowsToKeep = nodes[true].Any(n => n.AbstractBars.Count > 0) ? 0 : 1;
                }
                else if (options.HasFlag(EliminateEmptyRowsOptions.AtLeastAnyOneNode))
                {
                    emptyRowsToKeep = nodes[true].Any() ? 0 : 1;
                }
                // 下位に要素が無いところを消す
                foreach (var n in nodes[false].Skip(emptyRowsToKeep))
                {
                    kzCommand.RemoveNode(n, false);
                    removedCount++;
                }

                // 再帰処理してみる
                if (options.HasFlag(EliminateEmptyRowsOptions.Recursively))
                {
                    // Each subgroup is cleaned with the same options, so each can keep its own
                    // empty row, and its removals add to the total.
                    foreach (var n in nodes[true].Where(n => n.IsGroupNode))
                    {
                        removedCount += kzCommand.EliminateEmptyRows(n, options);
                    }
                }
                return removedCount;
            }
            return 0;
        }

        /// <summary>
        /// ドキュメントを指定のパスに保存します。
        /// </summary>
        /// <param name="path">保存先のパスを指定します</param>
        public static void SaveDocumentTo(this KZCommand kzCommand, string path, bool adjustEditSpan = false, bool resetObjId = false, bool resetNodeId = false, bool copyNodeNameToGroupBar = false)
        {
            // The path both picks the storage I/O and names the save target.
            kzCommand.SaveDocument2(Privozo.IO.StorageIOFactory.GetStorageIO(path, Privozo.IO.StorageIOFactory.GetDefaultEncoding()), path, adjustEditSpan, resetObjId, resetNodeId, copyNodeNameToGroupBar);
        }

        /// <summary>
        /// ドキュメントをファイルから読み込みます。
        /// </summary>
        /// <returns>保存されていたドキュメントで初期化されたKZCommandクラスのインスタンスを返します。</returns>
        public static KZCommand LoadDocumentFrom(string path)
        {
            // Not an extension method: it builds a new command over an empty document and fills it
            // from the file.
            KZCommand kzCommand = new(new Privozo.Network.KZDocument(), false);
            kzCommand.LoadDocument(path, false);
            return kzCommand;
        }
    }
}
