using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Privozo.DataType;
using Privozo.Network;

namespace Privozo.NetworkCommand.Helper
{
    /// <summary>
    /// Static helper that rebuilds the bar, constraint, tree, node and relation tables of
    /// doc.KZDataSet from the in-memory network. Each target table is cleared first, so rows that
    /// cannot be produced from the network are lost.
    /// </summary>
    public class NetworkToDataSet
    {
        /// <summary>
        /// Convert the network in the specified document to ODT dataset. 
        /// The converted result will be stored in doc.KZDataSet and
        /// the original dataset in the doc will be replaced.
        /// This converter will try its best to keep the original info
        /// in the document.
        /// The adjustment of EDIT_FROM and EDIT_UNTIL in A_ODOC is optional.
        /// The rule for adjusting EDIT_FROM and EDIT_UNTIL is:
        /// 1. Find the earliest and latest dates, perform the adjustment in last step via the found range.
        /// 2. If EDIT_FROM and EDIT_UNTIL both equal to the lower bound of the date (1970-01-01), EDIT_FROM will be set to now and EDIT_UNTIL to 1 year since EDIT_FROM (usually). EDIT_UNTIL may set to the upper bound of the date.
        /// 3. If EDIT_FROM and EDIT_UNTIL both not equal to the lower bound of the date (1970-01-01), EDIT_UNTIL will check to see if it is later than EDIT_FROM. EDIT_UNTIL set to 1 year since EDIT_FROM if EDIT_UNTIL is not later than EDIT_FROM. EDIT_FROM will not be adjusted even EDIT_FROM is equal to the upper bound of date (2500-01-01).
        /// 4. If EDIT_FROM is not equal to the lower bound (1970-01-01) and EDIT_UNTIL is equal to the lower bound, EDIT_UNTIL will be set to 1 year later than EDIT_FROM. EDIT_UNTIL may set to the upper bound of the date.
        /// 5. If EDIT_FROM is equal to the lower bound (1970-01-01) and EDIT_UNTIL is not equal to the lower bound, EDIT_FROM will be set to 1 year before than EDIT_UNTIL. EDIT_FROM may set to the lower bound of the date.
        /// Although OPC SERVER will always regenerate EDIT_UNTIL by EDIT_FROM instead of using the EDIT_UNTIL in the dataset, ZalriTra still adjust EDIT_UNTIL because ZALRITRA may display using EDIT_UNTIL to avoid unnecessary regeneration.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="bResetAllOBJIDs">force re-generation of all S_STORED_OBJID</param>
        /// <param name="bResetAllNODEIDs">force re-generation of all S_STORED_NODEID</param>
        public static void Execute(KZDocument doc, bool bResetAllOBJIDs, bool bResetAllNODEIDs, bool adjustEditSpan)
        {
            // IDs must be settled before any row is written. Bar, tree and relation rows all copy
            // S_STORED_OBJID or S_STORED_NODEID, and resource rows also copy their activity's ID.
            _EnsureOBJIDs(doc, bResetAllOBJIDs);
            _EnsureNODEIDs(doc, bResetAllNODEIDs);

            // A_A
            DataTable tbl = doc.KZDataSet.Tables["A_A"];
            // Every named table must already exist in the dataset. The indexer returns null for a
            // missing name, and the following call then throws NullReferenceException.
            tbl.Clear();
            DataRow row;
            foreach (ActivityBar abar in doc.ActivityBars)
            {
                row = tbl.NewRow();
                abar.ConvertTo(row);
                tbl.Rows.Add(row);
            }

            // A_R
            tbl = doc.KZDataSet.Tables["A_R"];
            tbl.Clear();
            for (int i = 0;i < doc.ResourceBars.Count;i++)
            {
                row = tbl.NewRow();
                doc.ResourceBars[i].ConvertTo(row);
                tbl.Rows.Add(row);
            }

            // A_C
            tbl = doc.KZDataSet.Tables["A_C"];
            tbl.Clear();
            for (int i = 0;i < doc.Constraints.Count;i++)
            {
                row = tbl.NewRow();
                doc.Constraints[i].ConvertTo(row);
                tbl.Rows.Add(row);
            }

            // trees
            KZCommand.NODEPOSITION pos = new KZCommand.NODEPOSITION();
            // Position i in each of the three name arrays must match doc.RootNodes[i], so
            // RootNodes needs at least eight entries.
            string[] arrTreeTables = new string[] { "A_TREER", "A_TREE1", "A_TREE2", "A_TREE3", "A_TREE4", "A_TREE5", "A_TREE6", "A_TREEMS" };
            for (int i = 0; i < arrTreeTables.Length; i++)
            {
                tbl = doc.KZDataSet.Tables[arrTreeTables[i]];
                tbl.Clear();
                var node = KZCommand.FirstNode(doc.RootNodes[i], -1, ref pos);
                while (node != null)
                {
                    row = tbl.NewRow();
                    row["RN"] = i + 1;
                    // Direct children of the root are stored with a null parent ID instead of the
                    // root's ID.
                    if (node.Parent != doc.RootNodes[i])
                    {
                        KZConvert.ToDB(row, "S_PARENT_STORED_NODEID", node.Parent.S_STORED_NODEID);
                    }
                    else
                    {
                        KZConvert.ToDB(row, "S_PARENT_STORED_NODEID", null);
                    }
                    KZConvert.ToDB(row, "S_STORED_NODEID", node.S_STORED_NODEID);
                    KZConvert.ToDB(row, "S_EXPAND_NORM", node.S_EXPAND_NORM);
                    KZConvert.ToDB(row, "S_EXPAND_TREE", node.S_EXPAND_TREE);
                    tbl.Rows.Add(row);

                    node = KZCommand.NextNode(ref pos);
                }
            }

            // nodes
            string[] arrNodeTables = new string[] { "A_NODER", "A_NODE1", "A_NODE2", "A_NODE3", "A_NODE4", "A_NODE5", "A_NODE6", "A_NODEMS" };
            for (int i = 0; i < arrNodeTables.Length; i++)
            {
                tbl = doc.KZDataSet.Tables[arrNodeTables[i]];
                tbl.Clear();
                var node = KZCommand.FirstNode(doc.RootNodes[i], -1, ref pos);
                while (node != null)
                {
                    row = tbl.NewRow();
                    node.ConvertTo(row);
                    // workaround: remove the S_CODE/S_DES of node under root; the last node appears with CODE or DES is the readonly node
                    if (node.Parent == doc.RootNodes[i] && node.IsLastNode)
                    {
                        // An empty UPString object is stored here, not DBNull.
                        row["S_CODE"] = new UPString();
                        row["S_DES"] = "";
                    }
                    tbl.Rows.Add(row);

                    node = KZCommand.NextNode(ref pos);
                }
            }

            // related bars of nodes
            string[] arrRelTables = new string[] { "A_RELR", "A_REL1", "A_REL2", "A_REL3", "A_REL4", "A_REL5", "A_REL6", "A_RELMS" };
            for (int i = 0; i < arrRelTables.Length; i++)
            {
                tbl = doc.KZDataSet.Tables[arrRelTables[i]];
                tbl.Clear();
                var node = KZCommand.FirstNode(doc.RootNodes[i], -1, ref pos);
                while (node != null)
                {
                    // This writes one row per attached bar. A node with no bars adds nothing, and
                    // a bar attached in several trees appears once in each tree's relation table.
                    foreach (var abar in node.AbstractBars)
                    {
                        row = tbl.NewRow();
                        KZConvert.ToDB(row, "S_STORED_OBJID", abar.S_STORED_OBJID);
                        KZConvert.ToDB(row, "S_STORED_NODEID", node.S_STORED_NODEID);
                        tbl.Rows.Add(row);
                    }

                    node = KZCommand.NextNode(ref pos);
                }
            }

            // This runs after the tree tables are refilled, so their RN ends up as the 1-based row
            // position.
            _EnsureRNColumn(doc.KZDataSet);
            // The edit span reads A_A, so it must run after A_A is rebuilt above.
            if (adjustEditSpan)
            {
                _EnsureEditSpan(doc.KZDataSet);
            }
        }

        /// <summary>
        /// Makes every activity and resource bar hold a non-empty S_STORED_OBJID that is unique
        /// across both kinds together. Constraints get no ID here.
        /// </summary>
        private static void _EnsureOBJIDs(KZDocument doc, bool bResetAllOBJIDs)
        {
            // A single map serves both bar kinds, so an activity and a resource bar may not share
            // an ID. On a duplicate, the bar met first keeps it, and activity bars are always
            // visited before resource bars.
            Dictionary<UPString, AbstractBar> allObjIds = new Dictionary<UPString, AbstractBar>();

            // reset empty STORED_OBJID to null and store the exisiting non-empty ones
            if (bResetAllOBJIDs)
            {
                foreach (var abar in doc.ActivityBars)
                {
                    // With the reset flag every bar loses its ID, and all IDs are regenerated
                    // below from the prefix.
                    abar.S_STORED_OBJID = null;
                }
                foreach (var rbar in doc.ResourceBars)
                {
                    rbar.S_STORED_OBJID = null;
                }
            }
            else
            {
                foreach (var abar in doc.ActivityBars)
                {
                    if (abar.S_STORED_OBJID == null)
                        continue;
                    if (abar.S_STORED_OBJID.Length == 0)
                    {
                        // empty is considered "null"
                        abar.S_STORED_OBJID = null;
                    }
                    else
                    {
                        if (allObjIds.ContainsKey(abar.S_STORED_OBJID))
                        {
                            // duplicated; reset to null
                            abar.S_STORED_OBJID = null;
                        }
                        else
                        {
                            allObjIds.Add(abar.S_STORED_OBJID, abar);
                        }
                    }
                }
                foreach (var rbar in doc.ResourceBars)
                {
                    if (rbar.S_STORED_OBJID == null)
                        continue;
                    if (rbar.S_STORED_OBJID.Length == 0)
                    {
                        // empty is considered "null"
                        rbar.S_STORED_OBJID = null;
                    }
                    else
                    {
                        if (allObjIds.ContainsKey(rbar.S_STORED_OBJID))
                        {
                            // duplicated; reset to null
                            rbar.S_STORED_OBJID = null;
                        }
                        else
                        {
                            allObjIds.Add(rbar.S_STORED_OBJID, rbar);
                        }
                    }
                }
            }

            // generates missing S_STORED_OBJID
            IdGenerator idGenerator = new IdGenerator(doc.DefaultStoredObjIdPrefix);
            // Activity bars are numbered before resource bars.
            foreach (var abar in doc.ActivityBars)
            {
                if (abar.S_STORED_OBJID == null)
                {
                    // Generated IDs skip any value still kept from the existing data. The loop
                    // relies on the generator eventually returning an unused value.
                    do
                    {
                        abar.S_STORED_OBJID = idGenerator.Next();
                    } while (allObjIds.ContainsKey(abar.S_STORED_OBJID));
                    allObjIds.Add(abar.S_STORED_OBJID, abar);
                }
            }
            foreach (var rbar in doc.ResourceBars)
            {
                if (rbar.S_STORED_OBJID == null)
                {
                    do
                    {
                        rbar.S_STORED_OBJID = idGenerator.Next();
                    } while (allObjIds.ContainsKey(rbar.S_STORED_OBJID));
                    allObjIds.Add(rbar.S_STORED_OBJID, rbar);
                }
            }
        }

        /// <summary>
        /// Same scheme for tree nodes: S_STORED_NODEID becomes non-empty and unique across all
        /// trees, not just within one tree.
        /// </summary>
        private static void _EnsureNODEIDs(KZDocument doc, bool bResetAllNODEIDs)
        {
            Dictionary<UPString, KzTreeNode> allNodeIds = new Dictionary<UPString, KzTreeNode>();
            KzTreeNode node;
            KZCommand.NODEPOSITION pos = new KZCommand.NODEPOSITION();

            // reset empty S_STORED_NODEID to null and store the exisiting non-empty ones
            if (bResetAllNODEIDs)
            {
                foreach (var root in doc.RootNodes)
                {
                    node = KZCommand.FirstNode(root, -1, ref pos);
                    while (node != null)
                    {
                        node.S_STORED_NODEID = null;
                        node = KZCommand.NextNode(ref pos);
                    }
                }
            }
            else
            {
                foreach (var root in doc.RootNodes)
                {
                    node = KZCommand.FirstNode(root, -1, ref pos);
                    while (node != null)
                    {
                        if (node.S_STORED_NODEID != null)
                        {
                            if (node.S_STORED_NODEID.Length == 0)
                            {
                                // empty is considered "null"
                                node.S_STORED_NODEID = null;
                            }
                            else
                            {
                                if (allNodeIds.ContainsKey(node.S_STORED_NODEID))
                                {
                                    // duplicated; reset to null
                                    node.S_STORED_NODEID = null;
                                }
                                else
                                {
                                    allNodeIds.Add(node.S_STORED_NODEID, node);
                                }
                            }
                        }

                        node = KZCommand.NextNode(ref pos);
                    }
                }
            }

            // generates missing S_STORED_NODEID
            IdGenerator idGenerator = new IdGenerator(doc.DefaultStoredNodeIdPrefix);
            // Generation indexes roots 0 to 7, so doc.RootNodes must hold at least eight roots.
            // Nodes are numbered tree by tree in that order.
            for (int i = (int)TREEID.ID_MIN; i <= (int)TREEID.ID_MS; i++)
            {
                node = KZCommand.FirstNode(doc.RootNodes[i], -1, ref pos);
                while (node != null)
                {
                    if (node.S_STORED_NODEID == null)
                    {
                        // Draws again until the ID is not already held by a kept node.
                        do
                        {
                            node.S_STORED_NODEID = idGenerator.Next();
                        } while (allNodeIds.ContainsKey(node.S_STORED_NODEID));
                        allNodeIds.Add(node.S_STORED_NODEID, node);
                    }

                    node = KZCommand.NextNode(ref pos);
                }
            }
        }

        /// <summary>
        /// Sets RN to the 1-based position of each row, e.g. the third row of A_OURL gets RN 3.
        /// This covers tables this class does not refill, so their existing rows are renumbered
        /// too. Every listed table must exist.
        /// </summary>
        private static void _EnsureRNColumn(DataSet kzds)
        {
            string[] tableIds = new string[]{ "A_TREER", "A_TREEMS", "A_TREE1", "A_TREE2", "A_TREE3", "A_TREE4", "A_TREE5", "A_TREE6", 
                "A_OBTLR", "A_OBTLMS", "A_OBTL1", "A_OBTL2", "A_OBTL3", "A_OBTL4", "A_OBTL5", "A_OBTL6",
                 "A_OBLYR", "A_OBLYMS", "A_OBLY1", "A_OBLY2", "A_OBLY3", "A_OBLY4", "A_OBLY5", "A_OBLY6",
                 "A_OHIDE", "A_OLEGND", "A_OFLOWA", "A_OFLOWC", "A_OURL"};
            for (int i = 0;i < tableIds.Length;i++)
            {
                DataTable tbl = kzds.Tables[tableIds[i]];
                for (int j = 0;j < tbl.Rows.Count;j++)
                {
                    tbl.Rows[j]["RN"] = j + 1;
                }
            }
        }

        /// <summary>
        /// Adjust EDIT_FROM and EDIT_UNTIL in A_ODOC based on values of table A_A, A_WPN and A_AV.
        /// Following cases is passed by test:
        /// Both of EDIT_FORM and EDIT_UNTIL is not valid, earliest.FromTime and latest.UntilTime is present;
        /// EDIT_FORM and EDIT_UNTIL is valid and the final calculation results lands within valid date range;
        /// Edge cases:
        /// EDIT_FORM and EDIT_UNTIL is valid, but EDIT_FORM is later than EDIT_UNTIL, and the final calculation results lands outside valid date range;
        /// Both of EDIT_FORM and EDIT_UNTIL is not valid, earliest.FromTime and latest.UntilTime is NOT present;
        /// Following situation have not been tested:
        /// One of EDIT_FORM or EDIT_UNTIL is not valid, earliest.FromTime is present but latest.UntilTime is NOT present
        /// </summary>
        /// <param name="kzds"></param>
        private static void _EnsureEditSpan(DataSet kzds)
        {
            // The limits act as "nothing found" sentinels: earliest starts at the upper limit and
            // latest at the lower one. A real date exactly equal to a limit is therefore treated
            // as missing.
            DateTime upperLimit = new DateTime(2500, 1, 1, 0, 0, 0); // 2500-01-01
            DateTime lowerLimit = new DateTime(1970, 1, 1, 0, 0, 0); // 1970-01-01 00:00:00
            DateTime earliest = upperLimit;
            DateTime latest = lowerLimit;

            // compute earliest and latest from A_A
            foreach (DataRow arow in kzds.Tables["A_A"].Rows)
            {
                // Values are cast directly, so these columns must hold DateTime. DBNull values are
                // skipped.
                if (!Convert.IsDBNull(arow["S_ES1"]) && ((DateTime)arow["S_ES1"]) < earliest)
                    earliest = (DateTime)arow["S_ES1"];
                if (!Convert.IsDBNull(arow["S_EF1"]) && ((DateTime)arow["S_EF1"]) > latest)
                    latest = (DateTime)arow["S_EF1"];
            }

            // compute earliest and latest from A_WPN
            foreach (DataRow wrow in kzds.Tables["A_WPN"].Rows)
            {
                if(!Convert.IsDBNull(wrow["dateFrom"]) && ((DateTime)wrow["dateFrom"]) < earliest)
                    earliest = (DateTime)wrow["dateFrom"];
                if(!Convert.IsDBNull(wrow["dateUntil"]) && ((DateTime)wrow["dateUntil"]) > latest)
                {
                    latest = (DateTime)wrow["dateUntil"];
                    // The span ends one day after the latest dateUntil, e.g. a dateUntil at
                    // midnight of day D gives a latest of midnight of D+1. The day is added only
                    // when this row sets a new latest.
                    latest = latest.AddDays(1.0);
                }
            }

            // compute earliest and latest from A_AV
            foreach (DataRow vrow in kzds.Tables["A_AV"].Rows)
            {
                if(!Convert.IsDBNull(vrow["S_DFRA"]) && ((DateTime)vrow["S_DFRA"]) < earliest)
                    earliest = (DateTime)vrow["S_DFRA"];
                if(!Convert.IsDBNull(vrow["S_DTOA"]) && ((DateTime)vrow["S_DTOA"]) > latest)
                    latest = (DateTime)vrow["S_DTOA"];
            }

            // compute earliest and latest from A_ODOC and do adjustment
            if(!Convert.IsDBNull(kzds.Tables["A_ODOC"].Rows[0]["EDIT_FROM"]))
            {
                // A_ODOC must have a row 0. Folding in the stored values makes the written span
                // contain the current EDIT_FROM and EDIT_UNTIL when they are set; a value equal
                // to the lower limit counts as unset.
                DateTime dtEditFrom = (DateTime)kzds.Tables["A_ODOC"].Rows[0]["EDIT_FROM"];
                if (dtEditFrom < earliest && dtEditFrom != lowerLimit)
                    earliest = dtEditFrom;
            }
            if(!Convert.IsDBNull(kzds.Tables["A_ODOC"].Rows[0]["EDIT_UNTIL"]))
            {
                DateTime dtEditUntil = (DateTime)kzds.Tables["A_ODOC"].Rows[0]["EDIT_UNTIL"];
                if (dtEditUntil > latest)
                    latest = dtEditUntil;
            }

            // do default edit span calculation
            if(earliest == upperLimit && latest == lowerLimit)
            {
                // dummy values when there are no any data in earliest and latest
                earliest = DateTime.Now;
                // DateTime.Now is local time, so a document with no dates gets a span from the
                // moment of conversion to one year later.
                latest = earliest.AddYears(1);
            }
            else if(earliest != upperLimit && latest != lowerLimit)
            {
                // if latest is smaller or equal to earliest, then add 1 years to latest
                if (earliest >= latest)
                    latest = earliest.AddYears(1);
            }
            else if(earliest != upperLimit && latest == lowerLimit)
            {
                // latest is missing
                latest = earliest.AddYears(1);
                // Only this branch and the one below clamp to the limits. In the both-present
                // branch, earliest plus one year is written unclamped.
                if (latest > upperLimit)
                    latest = upperLimit;
            }
            else
            {
                // earliest is missing
                earliest = latest.AddYears(-1);
                // A latest less than a year after the lower limit yields an earliest equal to the
                // lower limit.
                if (earliest < lowerLimit)
                    earliest = lowerLimit;
            }

            // set edit span
            kzds.Tables["A_ODOC"].Rows[0]["EDIT_FROM"] = earliest;
            kzds.Tables["A_ODOC"].Rows[0]["EDIT_UNTIL"] = latest;
        }
    }
}
