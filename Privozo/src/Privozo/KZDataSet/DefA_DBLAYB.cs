/*
 * Defines the A_DBLAYB table as five string columns, None, Bar1 to Bar3 and Progress, and
 * GetDEFTABLE returns that one static definition.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_DBLAYBテーブル
    /// </summary>
    internal class DefA_DBLAYB : DefTable
    {
    #region DEF定義

        /// <summary>
        /// Every column is string and every third DEFCOLUMN argument is null, and the field is
        /// built once when the type is initialized.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_DBLAYB", new DEFCOLUMN[]
            {
			 	new DEFCOLUMN(typeof(string), "None", null),
				new DEFCOLUMN(typeof(string), "Bar1", null),            //26-8-2「CODE　DES」を含む
				new DEFCOLUMN(typeof(string), "Bar2", null),            //26-8-2日程前半
				new DEFCOLUMN(typeof(string), "Bar3", null),            //26-8-2日程後半
				new DEFCOLUMN(typeof(string), "Progress", null)         //26-8-2進捗
			});

        #endregion
        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
