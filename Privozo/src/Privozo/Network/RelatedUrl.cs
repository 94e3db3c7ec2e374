using System;
using System.Collections;
using System.Collections.Generic;

namespace Privozo.Network
{
    /// <summary>リンク設定の 1 件。表示名と URL。</summary>
    public readonly struct RelatedUrl : IEquatable<RelatedUrl>
    {
        public string DisplayName { get; }
        public string Url { get; }

        public RelatedUrl(string displayName, string url)
        {
            // Nulls become string.Empty; only a default RelatedUrl, whose constructor never ran,
            // holds null fields.
            DisplayName = displayName ?? string.Empty;
            Url = url ?? string.Empty;
        }

        public void Deconstruct(out string displayName, out string url)
        {
            displayName = DisplayName;
            url = Url;
        }

        public bool Equals(RelatedUrl other)
            => DisplayName == other.DisplayName && Url == other.Url;

        public override bool Equals(object obj)
            => obj is RelatedUrl other && Equals(other);

        /// <summary>
        /// unchecked lets the multiply wrap instead of throwing under checked arithmetic. Both
        /// fields feed the hash, matching Equals; the null fields of a default value hash as 0.
        /// </summary>
        public override int GetHashCode()
            => unchecked(((DisplayName?.GetHashCode() ?? 0) * 397) ^ (Url?.GetHashCode() ?? 0));

        public static bool operator ==(RelatedUrl left, RelatedUrl right) => left.Equals(right);
        public static bool operator !=(RelatedUrl left, RelatedUrl right) => !left.Equals(right);

        public override string ToString() => DisplayName + " (" + Url + ")";
    }

    /// <summary>表示名と URL の配列のラッパー。表示名と URL を 1 件ずつ
    /// <see cref="RelatedUrl"/> として扱えるように見せる。
    /// 内部には元の表示名 / URL の配列を参照で保持し、
    /// ラッパー生成時のコピーを行わない。</summary>
    public sealed class UrlList : IReadOnlyList<RelatedUrl>
    {
        private readonly string[] _displayNames;
        private readonly string[] _urls;

        /// <summary>
        /// Both arrays are held by reference. Count comes from the display names only, so the URL
        /// array must be at least as long.
        /// </summary>
        internal UrlList(string[] displayNames, string[] urls)
        {
            _displayNames = displayNames;
            _urls = urls;
        }

        public int Count => _displayNames.Length;

        public RelatedUrl this[int index]
        {
            get
            {
                if (index < 0 || index >= _displayNames.Length) throw new ArgumentOutOfRangeException(nameof(index));
                // Each read builds a new RelatedUrl, which turns null entries into empty strings.
                return new RelatedUrl(_displayNames[index], _urls[index]);
            }
            set
            {
                if (index < 0 || index >= _displayNames.Length) throw new ArgumentOutOfRangeException(nameof(index));
                // Both arrays are written at the same index, so names and URLs stay paired.
                _displayNames[index] = value.DisplayName;
                _urls[index] = value.Url;
            }
        }

        public IEnumerator<RelatedUrl> GetEnumerator()
        {
            for (int i = 0; i < _displayNames.Length; i++)
                yield return new RelatedUrl(_displayNames[i], _urls[i]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
