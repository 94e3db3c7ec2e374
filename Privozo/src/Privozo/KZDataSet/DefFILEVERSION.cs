/*
 * Defines the FILEVERSION table with a single double column named VERSION, held in one static
 * definition that GetDEFTABLE returns on every call.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのFILEVERSIONテーブル
    /// </summary>
    internal class DefFILEVERSION : DefTable
    {
    #region DEF定義

        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "FILEVERSION", new DEFCOLUMN[]
            {
			 	new DEFCOLUMN(typeof(double), "VERSION", null),
            });
        #endregion

        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
