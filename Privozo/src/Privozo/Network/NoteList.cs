using System;
using System.Collections;
using System.Collections.Generic;

namespace Privozo.Network
{
    /// <summary>属性の文字列配列 (Notes / CheckIn / CheckOut) を <c>IReadOnlyList&lt;string&gt;</c> として扱い、
    /// <c>this[int]</c> setter も持つラッパー。
    /// 内部には元の配列 (<c>string[]</c>) を参照で保持し、ラッパー生成時のコピーを行わない。
    /// ライブ ビューであり、所有権は呼び出し元の <c>string[]</c> にあるため、破壊的な変更も引き続き
    /// インスタンスの配列に対して行われる (例: <c>this.Notes[1] = "..."</c>)。インデックスの読み出しでは
    /// null を string.Empty に正規化する。
    /// </summary>
    public sealed class NoteList : IReadOnlyList<string>
    {
        private readonly string[] _notes;

        /// <summary>
        /// No copy is made. Writes through the indexer change the caller's array, and later changes
        /// to that array show up here.
        /// </summary>
        internal NoteList(string[] notes) { _notes = notes; }

        public int Count => _notes.Length;

        public string this[int index]
        {
            get
            {
                if (index < 0 || index >= _notes.Length) throw new ArgumentOutOfRangeException(nameof(index));
                // Reads turn null slots into string.Empty, so callers never see null. The setter
                // can still store null.
                return _notes[index] ?? string.Empty;
            }
            set
            {
                if (index < 0 || index >= _notes.Length) throw new ArgumentOutOfRangeException(nameof(index));
                _notes[index] = value;
            }
        }

        public IEnumerator<string> GetEnumerator()
        {
            for (int i = 0; i < _notes.Length; i++) yield return _notes[i] ?? string.Empty;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
