/*
 * Declares the A_DBLAYT table, 85 string columns, for the DefTable base and returns it through
 * GetDEFTABLE. The column list overlaps A_DA heavily: both carry CODE, DES, the ES and EF columns
 * 1 to 3, WPN, DU, RDU, TFLOAT, QTY, CAPACITYPerUNIT, NOTE1 to NOTE20, WBS1 to WBS6 and MSTONE.
 * This table adds Progress, the combined ES1EF1 to ES3EF3 columns, R_QTY, PrimaryR, WPNDES, the
 * _HM columns and the WBS group ID and DES columns. It leaves out A_DA's SETUP, TIDY, URL and
 * PRIVATE columns, among others. The definition is built once and shared.
 */
using Privozo.KZDataSet;
using System;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_DBLAYTテーブル
    /// </summary>
    internal class DefA_DBLAYT : DefTable
    {
    #region DEF定義

        /// <summary>
        /// Columns are supplied in listed order: None, CODE, DES and Progress lead, and the
        /// combined ESnEFn columns come before the separate ES1 to ES3 and EF1 to EF3. NOTE1 to
        /// NOTE20 sit between CAPACITYPerUNIT and R_QTY, and RDU is last. The WBS group block runs
        /// from WBS1 to WBS5, each with G1 to G3 and an ID column followed by its DES column,
        /// giving 30 columns; WBS6 has no group columns. Only the ES1 and ES2 sets get _HM
        /// variants: ES1EF1_HM, ES1_HM and EF1_HM come before the group block, and ES2EF2_HM,
        /// ES2_HM and EF2_HM come after it.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_DBLAYT", new DEFCOLUMN[]
            {
                new DEFCOLUMN(typeof(string), "None", null),
                new DEFCOLUMN(typeof(string), "CODE", null),            //26-8-2
                new DEFCOLUMN(typeof(string), "DES", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "Progress", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "ES1EF1", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "ES2EF2", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "ES3EF3", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "ES1", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "ES2", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "ES3", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "EF1", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "EF2", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "EF3", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "DU", null),              //26-8-2
                new DEFCOLUMN(typeof(string), "TFLOAT", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "QTY", null),             //26-7-6
                new DEFCOLUMN(typeof(string), "CAPACITYPerUNIT", null), //26-3-1
                new DEFCOLUMN(typeof(string), "NOTE1", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE2", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE3", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE4", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE5", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE6", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE7", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE8", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE9", null),           //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE10", null),          //26-8-2　反映の必要なし  
                new DEFCOLUMN(typeof(string), "NOTE11", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE12", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE13", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE14", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE15", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE16", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE17", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE18", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE19", null),          //26-8-2　反映の必要なし
                new DEFCOLUMN(typeof(string), "NOTE20", null),          //26-8-2　反映の必要なし               
                new DEFCOLUMN(typeof(string), "R_QTY", null),           //26-8-2
                new DEFCOLUMN(typeof(string), "WBS1", null),            //26-8-2
                new DEFCOLUMN(typeof(string), "WBS2", null),            //26-8-2
                new DEFCOLUMN(typeof(string), "WBS3", null),            //26-8-2
                new DEFCOLUMN(typeof(string), "WBS4", null),            //26-8-2
                new DEFCOLUMN(typeof(string), "WBS5", null),            //26-8-2
                new DEFCOLUMN(typeof(string), "WBS6", null),            //26-8-2
                new DEFCOLUMN(typeof(string), "MSTONE", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "PrimaryR", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WPN", null),             //26-8-2
                new DEFCOLUMN(typeof(string), "WPNDES", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "ES1EF1_HM", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "ES1_HM", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "EF1_HM", null),          //26-8-2
                new DEFCOLUMN(typeof(string), "WBS1G1ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS1G1DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS1G2ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS1G2DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS1G3ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS1G3DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS2G1ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS2G1DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS2G2ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS2G2DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS2G3ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS2G3DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS3G1ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS3G1DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS3G2ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS3G2DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS3G3ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS3G3DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS4G1ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS4G1DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS4G2ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS4G2DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS4G3ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS4G3DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS5G1ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS5G1DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS5G2ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS5G2DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "WBS5G3ID", null),        //26-8-2
                new DEFCOLUMN(typeof(string), "WBS5G3DES", null),       //26-8-2
                new DEFCOLUMN(typeof(string), "ES2EF2_HM", null),       //26-9-2
                new DEFCOLUMN(typeof(string), "ES2_HM", null),       //26-9-2
                new DEFCOLUMN(typeof(string), "EF2_HM", null),       //26-9-2
                new DEFCOLUMN(typeof(string), "RDU", null)       //26-9-2
            });

        #endregion

        /// <summary>
        /// Returns the single static DEFTABLE instead of building a table per call, so every call
        /// and every DefA_DBLAYT object yields the same reference. The column list is data passed
        /// to the DEFTABLE constructor. Adding, removing or reordering a column therefore means
        /// editing only the array in s_defTable, and this method needs no change. Every column,
        /// including QTY, DU and the ES and EF columns, is declared string, and the third DEFCOLUMN
        /// argument is null for each. No column here carries a numeric or DateTime type.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE()
        {
            // The field is static readonly, so it is set once during the type's static
            // initialization and cannot be reassigned afterwards. readonly does not by itself make
            // the DEFTABLE or its column array immutable. If DEFTABLE allows changes, a change
            // made through this returned reference is visible to all later callers.
            return s_defTable;
        }
    }
}
