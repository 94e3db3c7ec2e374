using System.Data;

namespace Privozo.IO
{
    /// <summary>
    /// データセットを保存形式 (.kzd、CSV のフォルダ、XML) で読み書きする。
    /// </summary>
    public interface StorageIO
    {
        void SaveDataSet(string szStorageName, DataSet ds);
        void LoadDataSet(string szStorageName, DataSet ds);
        /// <summary>表の CSV ファイルを置いたフォルダから保存先を作る。</summary>
        void SaveFolder(string destination, string sourceFolder);
    }
}
