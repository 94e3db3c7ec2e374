/*
 * Front end for reading and writing a DataSet: each call asks StorageIOFactory for the StorageIO
 * that fits the path and encoding, then delegates to it. Without an encoding, loading falls back
 * to AbstractStorageIO.GetAnsiEncoding and saving falls back to
 * StorageIOFactory.GetDefaultEncoding.
 */
using System.Data;
using System.Text;

using Privozo.DataType;
using KZDataSet;

namespace Privozo.IO
{
    public static class KzStorage
    {
        internal static void LoadDataSet(string pathname, DataSet ds, Encoding? encoding = null)
        {
            StorageIO storageIo = StorageIOFactory.GetStorageIO(pathname, encoding ?? AbstractStorageIO.GetAnsiEncoding());
            storageIo.LoadDataSet(pathname, ds);
        }

        internal static void SaveDataSet(string pathname, DataSet ds, Encoding? encoding = null)
        {
            StorageIO storageIo = StorageIOFactory.GetStorageIO(pathname, encoding ?? StorageIOFactory.GetDefaultEncoding());
            storageIo.SaveDataSet(pathname, ds);
        }

        public static void SaveFolder(string destination, string sourceFolder)
        {
            var encoding = Encoding.UTF8; // フォルダの場合は常にUTF8
            StorageIO storageIo = StorageIOFactory.GetStorageIO(destination, encoding);
            storageIo.SaveFolder(destination, sourceFolder);
        }
    }
}
