/*
 * Describes the A_ANA table as seven columns for DefTable, and GetDEFTABLE returns the same static
 * definition on every call.
 */
using Privozo.KZDataSet;
using System;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_ANAテーブル
    /// </summary>
    internal class DefA_ANA : DefTable
    {
    #region DEF定義

        /// <summary>
        /// Two columns are DateTime and five are int, and the third DEFCOLUMN argument is null for
        /// each of them.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_ANA", new DEFCOLUMN[]
            {
			 	new DEFCOLUMN(typeof(DateTime), "TIMENOW", null),
				new DEFCOLUMN(typeof(int), "LONGEST", null),
				new DEFCOLUMN(typeof(int), "NOFIX", null),
				new DEFCOLUMN(typeof(int), "DEPENDENCIESALL", null),
				new DEFCOLUMN(typeof(DateTime), "DATEFINISH", null),
				new DEFCOLUMN(typeof(int), "TOTALFLOAT", null),
				new DEFCOLUMN(typeof(int), "NOSTRETCH", null),
            });
        #endregion

        internal override DEFTABLE GetDEFTABLE()
        {
            return s_defTable;
        }
    }
}
