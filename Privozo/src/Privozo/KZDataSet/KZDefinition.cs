/*
 * Builds System.Data tables from static definitions. A DefTable subclass supplies a DEFTABLE,
 * whose name and DEFCOLUMN array become a DataTable with typed columns and optional defaults.
 * Tables can be added to a DataSet, either replacing or keeping an existing table with the same
 * name, or built standalone. DefDataSet applies a batch of definitions with replacement, and can
 * also empty every table's rows while keeping the schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Privozo.KZDataSet
{
    /// <summary>データセット定義</summary>
    public abstract class DefTable
    {
        /// <summary>テーブル定義</summary>
        internal abstract DEFTABLE GetDEFTABLE();

        /// <summary>データベースにテーブルを作成する</summary>
        /// <param name="ds">KZDocument データベース</param>
        /// <param name="df">テーブル定義</param>
        /// <param name="bRecreateIfAlreadyExists">テーブルが既に存在する場合に再作成を行うあるか</param>
        public static void CreateTable(DataSet ds, DefTable df, bool bRecreateIfAlreadyExists)
        {
            DEFTABLE dft = df.GetDEFTABLE();
            CreateTable(ds, dft, bRecreateIfAlreadyExists);
        }

        internal static void CreateTable(DataSet ds, DEFTABLE dft, bool bRecreateIfAlreadyExists)
        {
            // The name is trimmed for lookup, removal and add alike, so " Orders" and "Orders"
            // address the same table. When bRecreateIfAlreadyExists is false, an existing table is
            // left as it is, whatever its columns.
            if (ds.Tables.Contains(dft.szTableName.Trim()))
                if (bRecreateIfAlreadyExists)
                    ds.Tables.Remove(dft.szTableName.Trim());
                else
                    return;

            AddTableColumns(ds.Tables.Add(dft.szTableName.Trim()), dft.DefColumns);
        }

        internal static DataTable CreateTable(DEFTABLE dft)
        {
            // Unlike the DataSet overload, this standalone table keeps the untrimmed name.
            DataTable dt = new DataTable(dft.szTableName);

            AddTableColumns(dt, dft.DefColumns);

            return dt;
        }

        private static void AddTableColumns(DataTable dt, IEnumerable<DEFCOLUMN> columns)
        {
            foreach (DEFCOLUMN column in columns)
            {
                // Column names are trimmed, so two definitions that differ only in surrounding
                // spaces collide, and Columns.Add throws DuplicateNameException.
                DataColumn dc = dt.Columns.Add(column.szColumnName.Trim(), column.DataType);

                // A column with a default also becomes non-nullable, so new rows get the default
                // instead of DBNull; because null means "no default", null itself cannot be a
                // default.
                if (column.DefaultValue != null)
                {
                    dc.DefaultValue = column.DefaultValue;
                    dc.AllowDBNull = false;
                }
            }
        }
    }

    class DEFCOLUMN
    {
        /// <summary>テーブル カラム型</summary>
        public readonly Type DataType;
        /// <summary>テーブル カラム名</summary>
        public readonly string szColumnName;
        /// <summary>テーブル デフォルト値</summary>
        public readonly object DefaultValue;

        public DEFCOLUMN(Type type, string szName, object objDefault = null)
        {
            szColumnName = szName;
            DataType = type;
            DefaultValue = objDefault;
        }
    }

    class DEFTABLE
    {
        public readonly string szTableName;
        public readonly DEFCOLUMN[] DefColumns;

        public DEFTABLE(string szName, params DEFCOLUMN[] defs)
        {
            szTableName = szName;
            // The params array is stored as passed, so a caller-supplied array is shared with this
            // definition.
            DefColumns = defs;
        }
    }

    /// <summary>DataSet 定義関連処理</summary>
    public class DefDataSet
    {
        /// <summary>KZDocument データベースにテーブルを作成する</summary>
        /// <param name="ds">KZDocument データベース</param>
        /// <param name="dfts">テーブル定義</param>
        public static void CreateTables(DataSet ds, DefTable[] dfts)
        {
            // Recreation is forced, so any same-named table already in ds is dropped along with
            // its rows.
            foreach (DefTable df in dfts)
                DefTable.CreateTable(ds, df, true);
        }

        /// <summary>データベースの内容を消去する</summary>
        /// <param name="ds">KZDocument データベース</param>
        /// <returns>true:成功、false:失敗</returns>
        public static bool ClearDataset(DataSet ds)
        {
            try
            {
                // Tables are cleared in order; if one Clear throws, the earlier tables stay
                // cleared and false is returned.
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    ds.Tables[i].Rows.Clear();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
