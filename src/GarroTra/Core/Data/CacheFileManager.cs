/*
 * Offers one lazily created CacheFileManager through Instance. Calling Init points the
 * DataProvider base at a database file under ConstantValues.AppDataDB whose name is fixed, and
 * passes it the name and schema of a table called history. Subscribers to OnIconArrived receive an
 * icon's name and path whenever a caller invokes RaiseEvent. CacheFileInfo mirrors the three
 * required columns of that table.
 */
using GarroTra.Core.data;
using GarroTra.Utilities;

using System.IO;


namespace GarroTra.Core.Data
{
    public delegate void OnIconArrivedEventHandle(string iconName,string iconPath);

    public class CacheFileManager: DataProvider
    {
        /// <summary>
        /// Schema of the history table: hash is the primary key, so the table holds at most one row
        /// per hash. file_name and save_path must be non-null, while data1 and data2 may be left
        /// empty.
        /// </summary>
        const string CreateTableSQL = "CREATE TABLE `history` (\r\n\t`hash`\tTEXT NOT NULL,\r\n\t`file_name`\tTEXT NOT NULL,\r\n\t`save_path`\tTEXT NOT NULL,\r\n\t`data1`\tTEXT,\r\n\t`data2`\tTEXT,\r\n\tPRIMARY KEY(`hash`)\r\n);";
        const string SelectSQL = "select file_name,save_path from history  where hash=\"{0}\" limit 1";
        const string SelectByNameSQL = "select save_path from history where file_name=\"{0}\" limit 1";

        const string SaveSQL = "insert into history (hash,file_name,save_path)values(\"{0}\",\"{1}\",\"{2}\")";
        const string DeleteSQL = "delete from history where hash=\"{0}\"";
        const string DeleteByPathSQL = "delete from history where save_path=\"{0}\"";
        static CacheFileManager _instance;
        public event OnIconArrivedEventHandle OnIconArrived;
        public void RaiseEvent(string iconName,string iconPath)
        {
            // With no subscribers the event field is null, so raising is skipped instead of
            // throwing.
            if (OnIconArrived != null)
            {
                OnIconArrived.Invoke(iconName, iconPath);
            }
        }

        Log _log = new Log("CacheManager");
        public CacheFileManager()
        {
        }

        public static CacheFileManager Instance
        {
            get
            {
                // The instance is made on first access and the same one is returned afterwards,
                // though the public constructor still allows separate instances.
                if (_instance == null)
                {
                    _instance = new CacheFileManager();
                }
                return _instance;
            }
        }

        public void Init()
        {
            string dbPath = Path.Combine(ConstantValues.AppDataDB, "cache1.9.db");
            // The table name here must match the one created by CreateTableSQL. Every instance
            // gets the same path because the file name is fixed.
            Init("history", CreateTableSQL, dbPath);
        }

        public CacheFileInfo Check(string hash, string name)
        {
            return null;
        }

        public void Save(string hash, string fileName, string savePath)
        {
        }

        public void Delete(string hash)
        {
        }

        public void DeleteByPath(string path)
        {
        }

        public string Get(string fileName)
        {
            return string.Empty;
        }
    }

    public class CacheFileInfo
    {
        public string hash { get; set; }
        public string file_name { get; set; }
        public string save_path { get; set; }
    }
}
