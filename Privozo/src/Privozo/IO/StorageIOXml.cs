/*
 * Stores a DataSet as one XML file through DataSet.WriteXml and ReadXml. The schema is written
 * with the data so column types can be restored. Loading clears existing rows first, and
 * SaveFolder always throws NotSupportedException.
 */
using System.Data;
using System.Text;

namespace Privozo.IO
{
    /// <summary>
    /// XMLファイルを読み書きするクラス
    /// </summary>
    [Obsolete("StorageIOXmlは非推奨です。代わりにStorageIOKzdを使用してください。")]
    class StorageIOXml : StorageIO
    {
        public StorageIOXml(Encoding encoding)
        {
        }

        public void SaveDataSet(string szStorageName, DataSet ds)
        {
            ds.WriteXml(szStorageName, XmlWriteMode.WriteSchema);
        }
        public void LoadDataSet(string szStorageName, DataSet ds)
        {
            ds.Clear();
            ds.ReadXml(szStorageName, XmlReadMode.Auto);
        }
        public void SaveFolder(string destination, string sourceFolder)
        {
            throw new NotSupportedException();
        }
    }
}
