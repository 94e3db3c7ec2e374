/*
 * Defines the A_DC table as ten string columns, and the GetDEFTABLE override returns that one
 * static definition.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_DCテーブル
    /// </summary>
    internal class DefA_DC : DefTable
    {
    #region DEF定義

        /// <summary>
        /// None comes first, then LEADC, WPNC, DUC, HFIRST, the OFFSET_X and OFFSET_Y pair, and
        /// NOTE1 to NOTE3. Every third DEFCOLUMN argument is null.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_DC",
            new DEFCOLUMN[] 
			{
				 new DEFCOLUMN(typeof(string), "None", null),
				 new DEFCOLUMN(typeof(string), "LEADC", null),
				 new DEFCOLUMN(typeof(string), "WPNC", null),
				 new DEFCOLUMN(typeof(string), "DUC", null),
				 new DEFCOLUMN(typeof(string), "HFIRST", null),
				 new DEFCOLUMN(typeof(string), "OFFSET_X", null),
				 new DEFCOLUMN(typeof(string), "OFFSET_Y", null),
				 new DEFCOLUMN(typeof(string), "NOTE1", null),
				 new DEFCOLUMN(typeof(string), "NOTE2", null),
				 new DEFCOLUMN(typeof(string), "NOTE3", null),
			});
    #endregion

        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
