/*
 * Stores a DataSet as a directory holding one headerless CSV file per table, named after the
 * table. Save and load first check the directory and record it with a trailing separator, then
 * handle each table in ds.Tables. MakeColumn writes each field and MakeLine joins them per row;
 * _ReadField reads them back, and LoadTable converts the text by column type. Fields match columns
 * by position only, so a table's columns must be in the order used when the file was written.
 * SaveFolder copies finished CSV files without parsing them.
 */
using System.Globalization;
using System.Text;

using ZalriTra.KzTools.Properties;


using System.Data;
using Privozo.DataType;

namespace Privozo.IO
{
    public class StorageIOCsv : StorageIO
    {
        /// <summary>
        /// Set by CheckAndSetDirectoryName and always ends with the directory separator. Must be set before
        /// SaveTable or LoadTable build a path.
        /// </summary>
        private string m_szDirectory;
        /// <summary>
        /// Used both to write and to read the files, so a file must be read with the encoding it
        /// was saved in.
        /// </summary>
        private readonly Encoding encoding;

        public StorageIOCsv(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public void SaveDataSet(string szStorageName, DataSet ds)
        {
            // Throws StorageIOException before any file is written if szStorageName is not an
            // existing directory.
            CheckAndSetDirectoryName(szStorageName);

            foreach (DataTable table in ds.Tables)
            {
                SaveTable(table);
            }
        }
        /// <summary>
        /// Copies the file for each name in KZDataSet.TableNames, overwriting any file at the
        /// destination. File.Copy throws if a source file is missing, and unlike the other entry
        /// points no directory check runs first.
        /// </summary>
        public void SaveFolder(string destinationFolder, string sourceFolder)
        {
            foreach (string szTableName in Privozo.KZDataSet.KZDataSet.TableNames)
            {
                string szSrcPathFileName = Path.Combine(sourceFolder, szTableName + ".csv");
                string szDestination = Path.Combine(destinationFolder, szTableName + ".csv");
                File.Copy(szSrcPathFileName, szDestination, true);
            }
        }
        public void LoadDataSet(string szStorageName, DataSet ds)
        {
            CheckAndSetDirectoryName(szStorageName);

            foreach (DataTable table in ds.Tables)
            {
                LoadTable(table);
            }
        }

        /// <summary>
        /// Example: on Unix "/data/set" is stored as "/data/set/", so paths built by appending the
        /// table name and .csv land inside it.
        /// </summary>
        private void CheckAndSetDirectoryName(string szStorageName)
        {
            if (!Directory.Exists(szStorageName))
            {
                throw new StorageIOException(string.Format(Resources.ERROR_DOES_NOT_EXIST, szStorageName));
            }

            if (szStorageName.EndsWith(Path.DirectorySeparatorChar))
            {
                m_szDirectory = szStorageName;
            }
            else
            {
                m_szDirectory = szStorageName + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>
        /// テーブルの内容をファイルに書き込む
        /// </summary>
        /// <param name="table"></param>
        private void SaveTable(DataTable table)
        {
            // Opens with append false, so an existing file is replaced; no header line is written.
            using var sw = new StreamWriter(m_szDirectory + table.TableName + ".csv", false, encoding);
            for (var i = 0; i < table.Rows.Count; ++i)
            {
                sw.WriteLine(MakeLine(table, table.Rows[i]));
            }
        }

        /// <summary>
        /// ファイルの内容をテーブルに読み込む
        /// </summary>
        /// <param name="table"></param>
        private void LoadTable(DataTable table)
        {
            string szPathFileName = m_szDirectory + table.TableName + ".csv";
            // Clearing first makes a load replace the table's rows rather than add to them. A
            // missing file leaves the table empty without an error.
            table.Rows.Clear();
            if (!File.Exists(szPathFileName))
            {
                table.Rows.Clear();
                return;
            }

            using (StreamReader sr = new(szPathFileName, encoding))
            {
                // Each physical line becomes one row, unless a quoted field is still open at its
                // end (an odd count of quotes): then the next lines join the row, each after a
                // "\n", until the field closes. A blank line still adds a row, with every column
                // left at its default.
                while (sr.Peek() != -1)
                {
                    string sz1Line = sr.ReadLine();
                    while (sz1Line.Count(c => c == '"') % 2 == 1 && sr.Peek() != -1)
                    {
                        sz1Line += "\n" + sr.ReadLine();
                    }
                    // Trims whitespace only at the two ends of the whole record; a quoted field
                    // spanning lines keeps its inner "\n" separators.
                    sz1Line = sz1Line.Trim();
                    int index = 0;
                    DataRow row = table.NewRow();
                    for (int i = 0; i < table.Columns.Count; ++i)
                    {
                        // Once the line has no more fields, _ReadField returns an empty string, so
                        // columns past the end of a short line keep their defaults. Fields past
                        // the last column are ignored.
                        string szVal = _ReadField(sz1Line, ref index);
                        // An empty field leaves the column's default, which is DBNull unless
                        // DefaultValue is set, so an empty string and a null both read back the
                        // same.
                        if (szVal.Length > 0)
                        {
                            if (table.Columns[i].DataType == typeof(UPString))
                            {
                                row[i] = new UPString(szVal);
                            }
                            // Booleans are written as 1 and 0, and TimeSpan in its invariant
                            // form; neither converts back through ChangeType.
                            else if (table.Columns[i].DataType == typeof(bool))
                            {
                                // Any text but "1" reads as false.
                                row[i] = szVal == "1";
                            }
                            else if (table.Columns[i].DataType == typeof(TimeSpan))
                            {
                                row[i] = TimeSpan.Parse(szVal, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // Dates come back through the invariant culture, which parses the
                                // dd-MMM-yyyy HH:mm text that MakeColumn writes.
                                row[i] = Convert.ChangeType(szVal, table.Columns[i].DataType, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                    table.Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Returns one field starting at iStartIndex and moves iStartIndex just past the next
        /// comma, or to -1 when no comma follows; a negative start returns an empty string. Leading
        /// spaces and tabs are skipped. Example: for the line "a""b",x the first call returns a"b
        /// and leaves the index at 7, and the second returns x and sets it to -1.
        /// </summary>
        private string _ReadField(string sz1Line, ref int iStartIndex)
        {
            System.Text.StringBuilder sb = new();
            sb.Length = 0;

            if (iStartIndex < 0)
            {
                return "";
            }

            // 行の長さを求める
            int iLength = sz1Line.Length;

            // スペースとtabを飛ばす
            while (iStartIndex < iLength && ((sz1Line[iStartIndex] == '\t') || (sz1Line[iStartIndex] == ' ')))
            {
                ++iStartIndex;
            }

            // Reached only when the rest of the line is blank. The index stays at the line length,
            // so later calls also return an empty string.
            if (iStartIndex == iLength)
            {
                return "";
            }

            // カラムが"で囲まれている場合
            if (sz1Line[iStartIndex] == '"')
            {
                // 最初の"はスキップして、""を探す
                ++iStartIndex;
                int iIndex = iStartIndex;
                while (iIndex < iLength)
                {
                    if (sz1Line[iIndex] == '"')
                    {
                        // A doubled quote stands for one quote: the text up to and including the
                        // first of the pair is kept, and both are skipped.
                        if ((iIndex + 1 < iLength) && sz1Line[iIndex + 1] == '"')
                        {
                            sb.Append(sz1Line.Substring(iStartIndex, iIndex + 1 - iStartIndex));
                            iStartIndex = iIndex = iIndex + 2;
                        }
                        else
                        {
                            // A single quote closes the field, and its text up to that quote is
                            // kept.
                            sb.Append(sz1Line.Substring(iStartIndex, iIndex - iStartIndex));
                            iIndex = iStartIndex = iIndex + 1;
                            break;
                        }
                    }
                    else
                    {
                        ++iIndex;
                    }
                }
                // Runs when the line ends inside the quotes, keeping the rest of the line as the
                // field.
                if (iStartIndex < iIndex)
                {
                    sb.Append(sz1Line.Substring(iStartIndex, iIndex - iStartIndex));
                    iStartIndex = iIndex;
                }
                if (iStartIndex >= iLength)
                {
                    iStartIndex = -1;
                }
                else
                {
                    // Anything between the closing quote and the next comma is dropped.
                    iStartIndex = sz1Line.IndexOf(',', iStartIndex);
                    if (iStartIndex >= 0)
                    {
                        iStartIndex += 1;
                    }
                    else
                    {
                        iStartIndex = -1;
                    }
                }
            }
            else
            {
                int iIndex = iStartIndex;
                // An unquoted field is taken as it stands up to the comma, trailing spaces
                // included, and any quotes inside it are kept literally.
                iStartIndex = sz1Line.IndexOf(',', iIndex);
                if (iStartIndex >= 0)
                {
                    sb.Append(sz1Line.AsSpan(iIndex, iStartIndex - iIndex));
                    ++iStartIndex;
                }
                else
                {
                    sb.Append(sz1Line.AsSpan(iIndex, iLength - iIndex));
                    iStartIndex = -1;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes columns in table.Columns order, separated by commas with none after the last,
        /// which is the positional order LoadTable relies on.
        /// </summary>
        protected string MakeLine(DataTable table, DataRow row)
        {
            System.Text.StringBuilder sb = new();
            bool bFirst = true;
            foreach (DataColumn col in table.Columns)
            {
                if (!bFirst)
                {
                    sb.Append(',');
                }
                sb.Append(MakeColumn(col.DataType, row[col.ColumnName]));
                bFirst = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every branch writes DBNull as an empty field, which LoadTable reads back as the column
        /// default; any type not listed throws StorageIOException.
        /// </summary>
        protected string MakeColumn(Type type, object obj)
        {
            // https://learn.microsoft.com/en-us/dotnet/api/system.data.datacolumn.datatype?view=net-7.0#system-data-datacolumn-datatype
            if (type == typeof(bool))
            {
                if (Convert.IsDBNull(obj)) return "";
                return (bool)obj ? "1" : "0";
            }
            if (type == typeof(byte))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((byte)obj).ToString();
            }
            if (type == typeof(char))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((char)obj).ToString();
            }
            if (type == typeof(DateTime))
            {
                if (Convert.IsDBNull(obj)) return "";
                // The invariant format gives English month abbreviations and keeps only hours and
                // minutes, so seconds are not written.
                return ((DateTime)obj).ToString("dd-MMM-yyyy HH:mm", DateTimeFormatInfo.InvariantInfo);
            }
            if (type == typeof(decimal))
            {
                if (Convert.IsDBNull(obj)) return "";
                // Decimal, float and double use the invariant culture, so the decimal separator
                // matches the invariant parsing in LoadTable.
                return ((decimal)obj).ToString(CultureInfo.InvariantCulture);
            }
            if (type == typeof(short))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((short)obj).ToString();
            }
            if (type == typeof(int))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((int)obj).ToString();
            }
            if (type == typeof(long))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((long)obj).ToString();
            }
            if (type == typeof(sbyte))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((sbyte)obj).ToString();
            }
            if (type == typeof(float))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((float)obj).ToString(CultureInfo.InvariantCulture);
            }
            if (type == typeof(string))
            {
                if (Convert.IsDBNull(obj)) return "";
                string sz = Convert.ToString(obj);
                // An empty string gets no quotes and leaves an empty field.
                if (sz.Length == 0)
                {
                    return "";
                }
                else
                {
                    // Wraps the value in quotes and doubles inner quotes, so commas and line
                    // breaks survive. Example: He said "hi" becomes "He said ""hi""".
                    StringBuilder sb = new();
                    sb.Append('"');
                    for (int i = 0; i < sz.Length; ++i)
                    {
                        if (sz[i] == '"')
                        {
                            sb.Append('"');
                        }
                        sb.Append(sz[i]);
                    }
                    sb.Append('"');
                    return sb.ToString();
                }
            }
            if (type == typeof(TimeSpan))
            {
                if (Convert.IsDBNull(obj)) return "";
                // TimeSpan.ToString() uses the constant format, which LoadTable parses back with
                // TimeSpan.Parse.
                return ((TimeSpan)obj).ToString();
            }
            if (type == typeof(ushort))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((ushort)obj).ToString();
            }
            if (type == typeof(uint))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((uint)obj).ToString();
            }
            if (type == typeof(ulong))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((ulong)obj).ToString();
            }
            if (type == typeof(double))
            {
                if (Convert.IsDBNull(obj)) return "";
                return ((double)obj).ToString(CultureInfo.InvariantCulture);
            }
            if (type == typeof(UPString))
            {
                // A UPString goes through the string branch, so it is quoted like any string.
                if (Convert.IsDBNull(obj)) return "";
                else return MakeColumn(typeof(string), obj.ToString());
            }
            throw new StorageIOException($"Data type {type} is not supported.");
        }
    }
}
