/*
 * Defines the A_DNOD3 table as seven string columns, CODE, DES and NOTE1 to NOTE5, served from one
 * static definition.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_DNOD3テーブル
    /// </summary>
    internal class DefA_DNOD3 : DefTable
    {
    #region DEF定義

        /// <summary>
        /// The same seven columns as A_DNOD1 and A_DNOD2, with no leading None column. Every third
        /// DEFCOLUMN argument is null.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_DNOD3", new DEFCOLUMN[]
            {
			 	new DEFCOLUMN(typeof(string), "CODE", null),
				new DEFCOLUMN(typeof(string), "DES", null),
				new DEFCOLUMN(typeof(string), "NOTE1", null),
				new DEFCOLUMN(typeof(string), "NOTE2", null),
				new DEFCOLUMN(typeof(string), "NOTE3", null),
				new DEFCOLUMN(typeof(string), "NOTE4", null),
				new DEFCOLUMN(typeof(string), "NOTE5", null),
            });
        #endregion

        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
