/*
 * Defines the A_OURL table as five columns and returns it from GetDEFTABLE. The Privozo.DataType
 * import supplies UPString for URL_TYPE.
 */
using Privozo.KZDataSet;
using Privozo.DataType;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_OURLテーブル
    /// </summary>
    internal class DefA_OURL : DefTable
    {
    #region DEF定義

        /// <summary>
        /// S_STATUS is uint here, whereas A_GLOBAL declares its S_STATUS as int.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_OURL", new DEFCOLUMN[]
            {
			 	new DEFCOLUMN(typeof(int), "RN", null),
				new DEFCOLUMN(typeof(UPString), "URL_TYPE", null),
				new DEFCOLUMN(typeof(string), "DISPLAY_NAME", null),
				new DEFCOLUMN(typeof(string), "URL", null),
				new DEFCOLUMN(typeof(uint), "S_STATUS", null),
            });
        #endregion

        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
