/*
 * Saves a DataSet as one zip archive of the CSV files that StorageIOCsv writes. Loading extracts
 * the archive into a temporary directory and reads the CSVs from there. Each save builds the CSVs
 * in a TemporaryDirectory and composes the archive into a temporary file. Only then is it copied
 * over the destination, and the temporary file is deleted even if a step fails.
 */
using System.Data;
using System.Text;

using ZalriTra.KzTools.Util;
using KZDataSet.IO.Zip;

namespace Privozo.IO
{
    public class StorageIOKzd : StorageIO
    {
        private readonly StorageIOCsv csvIo;

        public StorageIOKzd(Encoding encoding)
        {
            this.csvIo = new StorageIOCsv(encoding);
        }

        public void SaveDataSet(string szStorageName, DataSet ds)
        {
            using TemporaryDirectory td = new();
            csvIo.SaveDataSet(td.Path, ds);

            // 一時ファイル名を作成
            string tempFileName = Path.GetTempFileName();
            try
            {
                Zipper.Compose(tempFileName, td.Path);
                File.Copy(tempFileName, szStorageName, true);
            }
            finally
            {
                File.Delete(tempFileName);
            }
        }
        /// <summary>
        /// Same steps as SaveDataSet, but the archive is filled with copies of the CSV files
        /// already in sourceFolder.
        /// </summary>
        public void SaveFolder(string destination, string sourceFolder)
        {
            // フォルダから.kzdファイルを作成
            using TemporaryDirectory td = new();

            csvIo.SaveFolder(td.Path, sourceFolder);
            // 一時ファイル名を作成
            string tempFileName = Path.GetTempFileName();
            try
            {
                Zipper.Compose(tempFileName, td.Path);
                File.Copy(tempFileName, destination, true);
            }
            finally
            {
                File.Delete(tempFileName);
            }
        }

        public virtual void LoadDataSet(string szStorageName, DataSet ds)
        {
            FileInfo fi = new ( szStorageName );
            // FileInfo.Length throws FileNotFoundException for a missing file, so this check only
            // rejects an existing empty file.
            if (fi.Length <= 0)
            {
                throw new StorageIOException( string.Format(ZalriTra.KzTools.Properties.Resources.ERROR_EMPTY_FILE, szStorageName));
            }
            using TemporaryDirectory td = new();
            Zipper.Extract(szStorageName, td.Path);

            csvIo.LoadDataSet(td.Path, ds);
        }
    }
}
