/*
 * Collects edits to the document's resource definitions (A_RDEF) in an ordered working copy of
 * entries and applies them in one Commit. Each entry remembers the code it was loaded with, or
 * null if it was added, and the working copy also keeps an index by current code. Add, Remove,
 * Rename, ChangeCode and Reorder touch only that copy. Commit compares original and current codes
 * to find deletions and renames, then cascades them to resource bars, A_AV, A_RDEF and the
 * resource tree. Commit then writes attributes and new rows, fixes the order and reloads, so the
 * next round of edits starts from the committed state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Privozo;
using Privozo.DataType;
using Privozo.Network;
using ZalriTra.KzTools.Document;

namespace Privozo.NetworkCommand
{
    /// <summary>
    /// ドキュメントの資源定義の編集を集約する。
    /// 編集はワーキングコピーに対して行い、<see cref="Commit"/> で <see cref="KZDocument"/> へ一括反映する。
    /// </summary>
    public sealed class ResourceDefinitionManager
    {
        /// <summary>
        /// エントリ。<see cref="OriginalCode"/> は Commit で比較する変更前のコード。
        /// </summary>
        private sealed class Entry
        {
            /// <summary>変更前のコード。新規追加のエントリでは null。</summary>
            internal UPString OriginalCode;
            /// <summary>
            /// Shared with the caller through Add and Find, so edits to this object's Name,
            /// AggForce or Note1 are also written by Commit.
            /// </summary>
            internal Resource Resource;
        }

        /// <summary>
        /// Nothing is written here until Commit; the constructor reads it once through Reload.
        /// </summary>
        private readonly KZDocument _doc;
        /// <summary>
        /// Order of this list is the order Commit writes to A_RDEF.
        /// </summary>
        private readonly List<Entry> _entries = new List<Entry>();
        /// <summary>
        /// Keyed by current code, so it must be re-keyed whenever a code changes; duplicate and
        /// lookup checks rely on it.
        /// </summary>
        private readonly Dictionary<UPString, Entry> _byCode = new Dictionary<UPString, Entry>();

        internal ResourceDefinitionManager(KZDocument doc)
        {
            _doc = doc ?? throw new ArgumentNullException(nameof(doc));
            // Starts with every existing definition as an entry whose original code equals its
            // current code.
            Reload();
        }

        /// <summary>現在の定義を順序どおりに取得する（Commit で反映される順序）。</summary>
        public IReadOnlyList<Resource> Resources => _entries.Select(e => e.Resource).ToList();

        public int Count => _entries.Count;

        /// <summary>資源定義を追加する。index が範囲外のときは末尾。戻り値は追加した資源定義。</summary>
        public Resource Add(string code, string name, int aggForce = 0, string note1 = "", int index = -1)
        {
            // A null code becomes empty and is rejected just below.
            UPString key = new UPString(code ?? string.Empty);
            if (key.ToString().Length == 0)
            {
                throw new KZCommandException("ResourceDefinitionManager.Add : 資源コードが空です。");
            }
            // Checked only against the working copy: a code removed or renamed away can be reused
            // before Commit.
            if (_byCode.ContainsKey(key))
            {
                throw new KZCommandException("ResourceDefinitionManager.Add : 資源コードが重複しています。(Code = " + (string)key + ")");
            }
            Resource resource = new Resource
            {
                Code = key,
                Name = name,
                AggForce = aggForce,
                Note1 = note1,
                ServerData = string.Empty,
            };
            // A null original code marks the entry as new, so Commit appends a row instead of
            // updating one.
            Entry entry = new Entry { OriginalCode = null, Resource = resource };
            // Both a negative index and one at or past the end append; for example, with 3
            // entries, index 3 appends.
            if (index < 0 || index >= _entries.Count)
            {
                _entries.Add(entry);
            }
            else
            {
                _entries.Insert(index, entry);
            }
            _byCode[key] = entry;
            return resource;
        }

        /// <summary>資源定義を削除する。存在しない場合は false。</summary>
        public bool Remove(string code)
        {
            UPString key = new UPString(code ?? string.Empty);
            if (!_byCode.TryGetValue(key, out Entry entry))
            {
                return false;
            }
            // The row is not deleted yet; Commit deletes it because its original code no longer
            // appears among the entries.
            _entries.Remove(entry);
            _byCode.Remove(key);
            return true;
        }

        /// <summary>名前を変更する（コードは不変）。</summary>
        public void Rename(string code, string name)
        {
            // Looked up by current code, so after ChangeCode the new code must be used.
            Entry entry = FindEntry(code);
            if (entry == null)
            {
                throw new KZCommandException("ResourceDefinitionManager.Rename : 未知の資源コードです。(Code = " + code + ")");
            }
            entry.Resource.Name = name;
        }

        /// <summary>
        /// コードを変更する（A_RDEF・TREE_R・A_AV・資源バーへの反映は Commit 時に行う）。
        /// </summary>
        /// <exception cref="KZCommandException">未知のコード、空のコード、または重複するコードが指定された場合。</exception>
        public void ChangeCode(string oldCode, string newCode)
        {
            Entry entry = FindEntry(oldCode);
            if (entry == null)
            {
                throw new KZCommandException("ResourceDefinitionManager.ChangeCode : 未知の資源コードです。(Code = " + oldCode + ")");
            }
            UPString neoCode = new UPString(newCode ?? string.Empty);
            if (neoCode.ToString().Length == 0)
            {
                throw new KZCommandException("ResourceDefinitionManager.ChangeCode : 新しい資源コードが空です。");
            }
            // Only the current code changes; OriginalCode stays, which is how Commit later detects
            // the rename.
            UPString currentCode = entry.Resource.Code;
            if (currentCode == neoCode)
            {
                return;                                  // 変更なし
            }
            if (_byCode.ContainsKey(neoCode))
            {
                throw new KZCommandException("ResourceDefinitionManager.ChangeCode : 資源コードが重複しています。(Code = " + (string)neoCode + ")");
            }
            // Re-keying frees the old code, which allows swaps in two steps: A to X, then B to A.
            _byCode.Remove(currentCode);
            entry.Resource.Code = neoCode;
            _byCode[neoCode] = entry;
        }

        /// <summary>
        /// 順序を変更する。<paramref name="codes"/> は新しい順序のコード列で、現在の定義数と
        /// 過不足なく一致していること（未知・重複のコードは不正指定として失敗する）。
        /// </summary>
        public void Reorder(IEnumerable<string> codes)
        {
            // Null codes become empty strings and then fail as unknown.
            List<UPString> keys = codes.Select(c => new UPString(c ?? string.Empty)).ToList();
            // An equal count plus the unknown and duplicate checks below means the list must be an
            // exact permutation of the current entries.
            if (keys.Count != _entries.Count)
            {
                throw new KZCommandException("ResourceDefinitionManager.Reorder : 資源コードの数が現在の定義数と一致しません。");
            }
            List<Entry> ordered = new List<Entry>(keys.Count);
            HashSet<Entry> used = new HashSet<Entry>();
            foreach (UPString key in keys)
            {
                if (!_byCode.TryGetValue(key, out Entry entry))
                {
                    throw new KZCommandException("ResourceDefinitionManager.Reorder : 未知の資源コードです。(Code = " + (string)key + ")");
                }
                if (!used.Add(entry))
                {
                    throw new KZCommandException("ResourceDefinitionManager.Reorder : 資源コードが重複しています。(Code = " + (string)key + ")");
                }
                ordered.Add(entry);
            }
            // Only the order changes; the code index is unaffected.
            _entries.Clear();
            _entries.AddRange(ordered);
        }

        /// <summary>コードで資源定義を検索する。無ければ null。</summary>
        public Resource Find(string code)
        {
            return FindEntry(code)?.Resource;
        }

        /// <summary>
        /// 現在の状態を KZDocument に反映する。
        /// 反映対象: 削除・コード変更（カスケード込み）・名前・統括係数・備考・追加・順序と、資源ツリーの説明。
        /// </summary>
        public void Commit()
        {
            // 空のコードをバリデーション
            List<UPString> allCodes = _entries.Select(e => e.Resource.Code).ToList();
            // All checks run before the document is touched, so a rejected Commit leaves both the
            // document and the working copy unchanged.
            if (allCodes.Any(c => c == (UPString)null || c.ToString().Length == 0))
            {
                throw new KZCommandException("ResourceDefinitionManager.Commit : 空の資源コードは指定できません。");
            }
            // 重複のバリデーション
            var dup = allCodes.GroupBy(c => c).FirstOrDefault(g => g.Count() > 1);
            // GroupBy reports only the first duplicated code it finds.
            if (dup != null)
            {
                throw new KZCommandException("ResourceDefinitionManager.Commit : 資源コードが重複しています。(Code = " + (string)dup.Key + ")");
            }

            // 無くなったコードの削除（資源バー・担当者情報・資源定義）
            HashSet<UPString> kept = new HashSet<UPString>(
                _entries.Where(e => e.OriginalCode != (UPString)null).Select(e => e.OriginalCode));
            // Deletes every A_RDEF code not held as an original code by a surviving entry. This
            // runs before the code remap, while the tables still hold original codes. It also
            // ensures that renaming B to a removed A leaves a single A row. A code that was
            // removed and then re-added as new also lands here, so bars using the old code are
            // deleted.
            HashSet<UPString> removedCodes = new HashSet<UPString>(
                _doc.GetTableRows("A_RDEF")
                    .Select(r => KZConvert.ToUPString(r["CODE"]))
                    .Where(c => !kept.Contains(c)));
            if (removedCodes.Count > 0)
            {
                RemoveCodes(removedCodes);
            }

            // コード変更（コード切替えのカスケード）
            Dictionary<UPString, UPString> codeMap = new Dictionary<UPString, UPString>();
            foreach (Entry entry in _entries)
            {
                // Only existing entries whose code actually differs are mapped; new entries are
                // not in A_RDEF yet.
                if (entry.OriginalCode != (UPString)null && entry.OriginalCode != entry.Resource.Code)
                {
                    codeMap[entry.OriginalCode] = entry.Resource.Code;
                }
            }
            if (codeMap.Count > 0)
            {
                // Each row or bar is looked up once, so a swap such as A to B with B to A does not
                // chain.
                ApplyCodeMap(codeMap);
            }

            // 属性の編集
            foreach (Entry entry in _entries.Where(e => e.OriginalCode != (UPString)null))
            {
                // Finds the row by its current code, which works only because the remap above has
                // already rewritten A_RDEF.
                UpdateExistingRow(entry);
            }
            // 新規の追加（末尾。順序はこの後の ChangeResourceOrderOfResourceMaster で確定）
            foreach (Entry entry in _entries.Where(e => e.OriginalCode == (UPString)null))
            {
                // Appended at the end; the reorder that follows moves them to their working-copy
                // positions.
                AppendNewRow(entry.Resource);
            }

            // 順序の確定
            new KZCommand(_doc, false).ChangeResourceOrderOfResourceMaster(
                _entries.Select(e => e.Resource.Code.ToString()));

            // 資源ツリーの説明を資源名と揃える
            SyncResourceTreeNodeNames();

            // Rebuilds the entries from the document, so new entries get original codes and
            // removed ones disappear; Resource objects returned earlier are no longer tracked.
            Reload();
        }

        // ========================================================================================

        private void Reload()
        {
            // Clearing both collections keeps the list and the index in step.
            _entries.Clear();
            _byCode.Clear();
            foreach (Resource resource in _doc.GetResources())
            {
                Entry entry = new Entry { OriginalCode = resource.Code, Resource = resource };
                _entries.Add(entry);
                // If the document held a code twice, the index would keep the later entry while
                // the list kept both.
                _byCode[resource.Code] = entry;
            }
        }

        private Entry FindEntry(string code)
        {
            // Null is looked up as an empty code, which never matches since empty codes cannot be
            // added.
            UPString key = new UPString(code ?? string.Empty);
            return _byCode.TryGetValue(key, out Entry entry) ? entry : null;
        }

        /// <summary>
        /// 指定のコードを参照する資源バー・担当者情報(A_AV)の行と、資源定義(A_RDEF)の行を削除し、資源ツリー(TREE_R)を更新する。
        /// </summary>
        private void RemoveCodes(HashSet<UPString> codes)
        {
            KZCommand cmd = new KZCommand(_doc, false);
            // The index advances only when a bar is kept, so a removal that shifts the list does
            // not skip the next bar.
            for (int i = 0; i < _doc.ResourceBars.Count;)
            {
                ResourceBar bar = _doc.ResourceBars[i];
                if (bar.S_RES_CODE != (UPString)null && codes.Contains(bar.S_RES_CODE))
                {
                    cmd.RemoveResourceBar(bar);
                }
                else
                {
                    i++;
                }
            }
            RemoveRows(_doc.KZDataSet.Tables["A_AV"], "S_CODE", codes);
            RemoveRows(_doc.KZDataSet.Tables["A_RDEF"], "CODE", codes);
            // Runs after the A_RDEF rows are gone, so the resource tree follows the reduced table.
            cmd._MergeTREE_RFromA_RDEF();
        }

        // 指定コードの行を削除する
        private static void RemoveRows(DataTable tbl, string column, HashSet<UPString> codes)
        {
            // Same pattern as for bars: the index advances only on a kept row; rows with a null
            // code are kept.
            for (int i = 0; i < tbl.Rows.Count;)
            {
                UPString code = KZConvert.ToUPString(tbl.Rows[i][column]);
                if (code != (UPString)null && codes.Contains(code))
                {
                    tbl.Rows.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>コードを切り替える（資源バー・A_AV・A_RDEF・資源ツリー）。</summary>
        private void ApplyCodeMap(Dictionary<UPString, UPString> map)
        {
            // Bars without a code, or with an unmapped code, are left alone.
            foreach (ResourceBar bar in _doc.ResourceBars)
            {
                if (bar.S_RES_CODE != (UPString)null && map.TryGetValue(bar.S_RES_CODE, out UPString neo))
                {
                    bar.S_RES_CODE = neo;
                }
            }
            RemapColumn(_doc.KZDataSet.Tables["A_AV"], "S_CODE", map);
            RemapColumn(_doc.KZDataSet.Tables["A_RDEF"], "CODE", map);
            // Only the direct children of the resource tree root are remapped here.
            foreach (Privozo.Network.KzTreeNode node in _doc.GetRootNode(TreeId.Resource).Nodes)
            {
                if (node.S_CODE != (UPString)null && map.TryGetValue(node.S_CODE, out UPString neo))
                {
                    node.S_CODE = neo;
                }
            }
        }

        private static void RemapColumn(DataTable tbl, string column, Dictionary<UPString, UPString> map)
        {
            // Each row is read once, so a new code is never remapped again within the same pass.
            foreach (DataRow row in tbl.Rows)
            {
                UPString code = KZConvert.ToUPString(row[column]);
                if (code != (UPString)null && map.TryGetValue(code, out UPString neo))
                {
                    row[column] = neo;
                }
            }
        }

        /// <summary>既存行の属性を更新する（順序は ChangeResourceOrderOfResourceMaster が担当）。</summary>
        private void UpdateExistingRow(Entry entry)
        {
            UPString code = entry.Resource.Code;
            // A linear scan by current code; a missing row throws after earlier Commit steps have
            // already changed the document. Only DES, AGG_FORCE and NOTE1 are written.
            DataRow row = _doc.GetTableRows("A_RDEF").FirstOrDefault(r => KZConvert.ToUPString(r["CODE"]) == code);
            if (row == null)
            {
                throw new KZCommandException("ResourceDefinitionManager.Commit : 資源が見つかりません。(Code = " + (string)code + ")");
            }
            row["DES"] = entry.Resource.Name;
            row["AGG_FORCE"] = entry.Resource.AggForce;
            row["NOTE1"] = entry.Resource.Note1;
        }

        /// <summary>
        /// 登録済みの資源名に基づいて、資源ツリー(TREE_R)のノードの説明を更新します。
        /// </summary>
        private void SyncResourceTreeNodeNames()
        {
            // Uses the index by current code, which after the remap matches the S_CODE of
            // first-level tree nodes; nodes without a code or with an unknown code keep their
            // description.
            foreach (Privozo.Network.KzTreeNode node in _doc.GetRootNode(TreeId.Resource).Nodes)
            {
                if (node.S_CODE != (UPString)null && _byCode.TryGetValue(node.S_CODE, out Entry entry))
                {
                    node.S_DES = entry.Resource.Name;
                }
            }
        }

        /// <summary>新規行を A_RDEF の末尾に追加する（順序は Commit の再順序で確定）。</summary>
        private void AppendNewRow(Resource resource)
        {
            // ServerData is not written to the row; only CODE, DES, AGG_FORCE and NOTE1 are set.
            DataTable tbl = _doc.KZDataSet.Tables["A_RDEF"];
            DataRow row = tbl.NewRow();
            row["CODE"] = resource.Code;
            row["DES"] = resource.Name;
            row["AGG_FORCE"] = resource.AggForce;
            row["NOTE1"] = resource.Note1;
            tbl.Rows.Add(row);
        }
    }
}
