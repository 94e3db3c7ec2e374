/*
 * Defines the A_GLOBAL table as two columns, a string S_KEY and an int S_STATUS, returned as one
 * shared static definition.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_GLOBALテーブル
    /// </summary>
    internal class DefA_GLOBAL : DefTable
    {
    #region DEF定義

        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_GLOBAL", new DEFCOLUMN[]
            {
			 	new DEFCOLUMN(typeof(string), "S_KEY", null),
				new DEFCOLUMN(typeof(int), "S_STATUS", null),
            });
        #endregion

        /// <summary>
        /// Returns the shared field and never builds a new table.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
