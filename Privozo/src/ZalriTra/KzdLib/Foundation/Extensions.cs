/*
 * Generic helpers for walking trees and reading dictionaries, plus a timeout for tasks. Both walks
 * are lazy iterators that do nothing until enumerated. TraverseAncestors follows a parent function
 * given by the caller, and TraverseTreeAsDepthFirst keeps its own stack instead of recursing,
 * asking the pruner for each node whether to yield it and whether to go into its children.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalriTra.KzdLib.Foundation
{
    /// <summary>
    /// 木をたどるときに、ノードごとに返す刈り込みの指示。
    /// </summary>
    public enum TreePruning
    {
        /// <summary>ノードを返し、子もたどる。</summary>
        NO_PRUNE,
        /// <summary>ノードは返すが、子はたどらない。</summary>
        NO_EXAMINE,
        /// <summary>ノードも子も返さない。</summary>
        NO_ENTER,
    }

    public static class Extensions
    {
        /// <summary>
        /// 自身から親へたどる。isLast が真になったノードまでを返す。
        /// </summary>
        public static IEnumerable<T> TraverseAncestors<T>(this T self, Func<T, bool> isLast, Func<T, T> parentOf)
        {
            // self is always yielded first, even when isLast(self) is true; the loop ends only
            // through isLast, so isLast must become true at the top or parentOf is called beyond
            // it.
            for (var node = self; ; node = parentOf(node))
            {
                yield return node;
                if (isLast(node))
                    yield break;
            }
        }

        /// <summary>
        /// 深さ優先 (先行順) で自身と子孫を返す。pruner が null なら木全体を返す。
        /// </summary>
        public static IEnumerable<T> TraverseTreeAsDepthFirst<T>(
            this T root, Func<T, IEnumerable<T>> childrenOf, Func<T, TreePruning>? pruner = null)
        {
            var stack = new Stack<T>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                // With no pruner, each node counts as NO_PRUNE and the whole tree is returned.
                var pruning = pruner?.Invoke(node) ?? TreePruning.NO_PRUNE;
                if (pruning == TreePruning.NO_ENTER)
                    continue;
                yield return node;
                if (pruning == TreePruning.NO_EXAMINE)
                    continue;
                // Children are copied and pushed in reverse so the first child is popped next;
                // children A, B, C are pushed as C, B, A, keeping the preorder left to right.
                var children = new List<T>(childrenOf(node));
                for (int i = children.Count - 1; i >= 0; i--)
                    stack.Push(children[i]);
            }
        }

        /// <summary>
        /// key があればその値に func を適用した結果を、なければ defaultValue を返す。
        /// </summary>
        public static TResult InvokeIfContainsKey<TKey, TValue, TResult>(
            this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue, TResult> func, TResult defaultValue)
        {
            // One lookup only; a key present with a null value still goes to func.
            return dictionary.TryGetValue(key, out var value) ? func(value) : defaultValue;
        }

        /// <summary>
        /// key があればその値を、なければ defaultValueFactory の結果を返す (辞書には加えない)。
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(
            this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> defaultValueFactory)
        {
            // The factory runs only when the key is missing.
            return dictionary.TryGetValue(key, out var value) ? value : defaultValueFactory();
        }

        /// <summary>
        /// timeout までに終わらなければ TimeoutException を投げる。
        /// </summary>
        public static Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            // WaitAsync faults the returned task with TimeoutException once timeout passes; the
            // task it wraps keeps running.
            return task.WaitAsync(timeout);
        }
    }
}
