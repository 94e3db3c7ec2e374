/*
 * Defines the A_DNODR table as seven string columns, CODE, DES and NOTE1 to NOTE5, served from one
 * static definition.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_DNODRテーブル
    /// </summary>
    internal class DefA_DNODR : DefTable
    {
    #region DEF定義

        /// <summary>
        /// The layout is the same as A_DNOD1 to A_DNOD6 and A_DNODMS, and CODE is first rather than
        /// None. Every third argument is null.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_DNODR", new DEFCOLUMN[]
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
