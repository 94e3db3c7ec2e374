/*
 * Maps each TreeId to a fixed UPString name through one static table and back, and converts
 * between TreeId and TREEID by casting. Both directions read the same table, so a TreeId missing
 * from it has no name.
 */
using System.Collections.Generic;
using System.Linq;

using Privozo.DataType;

namespace Privozo.Network
{
    public static class TreeIdExtension
    {
        static readonly Dictionary<TreeId, UPString> Names
            = new Dictionary<TreeId, UPString>
            {
                [TreeId.Resource] = new("TREEID_R"),
                [TreeId.Tree1] = new("TREEID_1"),
                [TreeId.Tree2] = new("TREEID_2"),
                [TreeId.Tree3] = new("TREEID_3"),
                [TreeId.Tree4] = new("TREEID_4"),
                [TreeId.Tree5] = new("TREEID_5"),
                [TreeId.Tree6] = new("TREEID_6"),
                [TreeId.Milestone] = new("TREEID_MS"),
            };

        /// <summary>
        /// Indexes the table directly, so a TreeId with no entry, such as TreeId.Unknown, throws
        /// KeyNotFoundException.
        /// </summary>
        public static UPString ToUPString(this TreeId treeId) => Names[treeId];
        public static TREEID ToTREEID(this TreeId treeId) => (TREEID)treeId;
        public static TreeId ToTreeId(this TREEID treeId) => (TreeId)treeId;

        public static TreeId FromUPString(UPString treeIdString)
        {
            // Scans the table comparing names with ==. An unmatched string falls back to
            // TreeId.Unknown, so First never throws.
            var q = Names.Where(kv => kv.Value == treeIdString)
                 .Select(kv => kv.Key)
                 .DefaultIfEmpty(TreeId.Unknown);
            return q.First();
        }
    }
}
