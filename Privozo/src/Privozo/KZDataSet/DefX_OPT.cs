/*
 * Defines the X_OPT table as four int columns, and GetDEFTABLE returns that single static
 * definition.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのX_OPTテーブル
    /// </summary>
    internal class DefX_OPT : DefTable
    {
    #region DEF定義

        /// <summary>
        /// AUTOROLLUP, BBODY_HORLINE_MODE, TOTAL_RESOURCE_ENABLED and RESOURCE_DURATION_ENABLED are
        /// all int, and each third DEFCOLUMN argument is null.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "X_OPT", new DEFCOLUMN[]
            {
			 	new DEFCOLUMN(typeof(int), "AUTOROLLUP", null),
				new DEFCOLUMN(typeof(int), "BBODY_HORLINE_MODE", null),
				new DEFCOLUMN(typeof(int), "TOTAL_RESOURCE_ENABLED", null),
                new DEFCOLUMN(typeof(int), "RESOURCE_DURATION_ENABLED", null),
            });
        #endregion

        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
