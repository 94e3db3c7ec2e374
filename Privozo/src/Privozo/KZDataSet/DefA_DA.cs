/*
 * Declares the A_DA table definition, 65 columns all typed string, and gives it to the DefTable
 * base through the GetDEFTABLE override. The definition is built once in a static readonly field
 * when the type is initialized. Every DefA_DA instance therefore returns the same DEFTABLE object,
 * and a call does no work of its own. Changing the table's shape means editing only the column
 * array.
 */
using Privozo.KZDataSet;

namespace Privozo.KZDataSet
{
    /// <summary>
    /// DEFタイプのA_DAテーブル
    /// </summary>
    internal class DefA_DA : DefTable
    {
    #region DEF定義

        /// <summary>
        /// Columns are passed in the order listed: None first, then CODE and DES, the ES and EF
        /// pairs 1 to 3, WPN, the SETUP and TIDY groups, DU, RDU, CDU and PC, then CQTY through
        /// LATEST, NOTE1 to NOTE20, R, WBS1 to WBS6, MSTONE, the three Primary columns, URL1 to
        /// URL5, PRIVATE1 and PRIVATE2, and TextAlign last. Every column, QTY and DU included, is
        /// string, and every third argument is null. The trailing comma after TextAlign is legal in
        /// a C# array initializer. readonly only stops the field from being reassigned and does not
        /// by itself freeze the DEFTABLE or the array.
        /// </summary>
        private static readonly DEFTABLE s_defTable = new DEFTABLE(
            "A_DA", 
            new DEFCOLUMN[] {
                new DEFCOLUMN(typeof(string), "None", null),
                new DEFCOLUMN(typeof(string), "CODE", null),
                new DEFCOLUMN(typeof(string), "DES", null),
                new DEFCOLUMN(typeof(string), "ES1", null),
                new DEFCOLUMN(typeof(string), "EF1", null),
                new DEFCOLUMN(typeof(string), "ES2", null),
                new DEFCOLUMN(typeof(string), "EF2", null),
                new DEFCOLUMN(typeof(string), "ES3", null),
                new DEFCOLUMN(typeof(string), "EF3", null),
                new DEFCOLUMN(typeof(string), "WPN", null),
                new DEFCOLUMN(typeof(string), "SETUP_E", null),
                new DEFCOLUMN(typeof(string), "SETUP_I", null),
                new DEFCOLUMN(typeof(string), "SETUP_A", null),
                new DEFCOLUMN(typeof(string), "DU", null),
                new DEFCOLUMN(typeof(string), "TIDY_A", null),
                new DEFCOLUMN(typeof(string), "TIDY_I", null),
                new DEFCOLUMN(typeof(string), "TIDY_E", null),
                new DEFCOLUMN(typeof(string), "RDU", null),
                new DEFCOLUMN(typeof(string), "CDU", null),
                new DEFCOLUMN(typeof(string), "PC", null),
                new DEFCOLUMN(typeof(string), "CQTY", null), //２６-７－６
                new DEFCOLUMN(typeof(string), "TFLOAT", null), //２６-７－６
                new DEFCOLUMN(typeof(string), "QTY", null), //２６-７－６
                new DEFCOLUMN(typeof(string), "CAPACITYPerUNIT", null), //２６－３－１
                new DEFCOLUMN(typeof(string), "NO_ANALYSE", null),  //２６－３－１
                new DEFCOLUMN(typeof(string), "LATEST", null),  //２６－３－１
                new DEFCOLUMN(typeof(string), "NOTE1", null),
                new DEFCOLUMN(typeof(string), "NOTE2", null),
                new DEFCOLUMN(typeof(string), "NOTE3", null),
                new DEFCOLUMN(typeof(string), "NOTE4", null),
                new DEFCOLUMN(typeof(string), "NOTE5", null),
                new DEFCOLUMN(typeof(string), "NOTE6", null),
                new DEFCOLUMN(typeof(string), "NOTE7", null),
                new DEFCOLUMN(typeof(string), "NOTE8", null),
                new DEFCOLUMN(typeof(string), "NOTE9", null),
                new DEFCOLUMN(typeof(string), "NOTE10", null),
                new DEFCOLUMN(typeof(string), "NOTE11", null),
                new DEFCOLUMN(typeof(string), "NOTE12", null),
                new DEFCOLUMN(typeof(string), "NOTE13", null),
                new DEFCOLUMN(typeof(string), "NOTE14", null),
                new DEFCOLUMN(typeof(string), "NOTE15", null),
                new DEFCOLUMN(typeof(string), "NOTE16", null),
                new DEFCOLUMN(typeof(string), "NOTE17", null),
                new DEFCOLUMN(typeof(string), "NOTE18", null),
                new DEFCOLUMN(typeof(string), "NOTE19", null),
                new DEFCOLUMN(typeof(string), "NOTE20", null),
                new DEFCOLUMN(typeof(string), "R", null),
                new DEFCOLUMN(typeof(string), "WBS1", null),
                new DEFCOLUMN(typeof(string), "WBS2", null),
                new DEFCOLUMN(typeof(string), "WBS3", null),
                new DEFCOLUMN(typeof(string), "WBS4", null),
                new DEFCOLUMN(typeof(string), "WBS5", null),
                new DEFCOLUMN(typeof(string), "WBS6", null),
                new DEFCOLUMN(typeof(string), "MSTONE", null),
                new DEFCOLUMN(typeof(string), "PrimaryES", null),
                new DEFCOLUMN(typeof(string), "PrimaryEF", null),
                new DEFCOLUMN(typeof(string), "PrimaryDU", null),
                new DEFCOLUMN(typeof(string), "URL1", null),
                new DEFCOLUMN(typeof(string), "URL2", null),
                new DEFCOLUMN(typeof(string), "URL3", null),
                new DEFCOLUMN(typeof(string), "URL4", null),
                new DEFCOLUMN(typeof(string), "URL5", null),
                new DEFCOLUMN(typeof(string), "PRIVATE1", null),
                new DEFCOLUMN(typeof(string), "PRIVATE2", null),
                new DEFCOLUMN(typeof(string), "TextAlign", null),
 
            });
    #endregion

        /// <summary>
        /// Overrides the DefTable member by returning the shared static definition instead of
        /// building one. Repeated calls and different DefA_DA objects all get the same reference.
        /// </summary>
        internal override DEFTABLE GetDEFTABLE()
        {
            // The same object is handed out each time. If DEFTABLE lets its contents change, a
            // change made through this reference is seen by every other caller of GetDEFTABLE on
            // this type.
            return s_defTable;
        }
    }
}
