/*
 * Gives subclasses a one-way first-time-initialization flag and a logger, while its Init, Exec,
 * GetList, GetRow and GetScalar entry points each throw NotSupportedException when called.
 */
using System;
using System.Collections.Generic;
using GarroTra.Utilities;
namespace GarroTra.Core.data
{
    public class DataProvider
    {
        /// <summary>
        /// Starts false and can become true only through FinishFirstTimeInitialize, since the
        /// setter is private; nothing here resets it.
        /// </summary>
        protected bool IsFirstTimeInitilizeFinished { get; private set; }

        private const string _checkTableSQL = "SELECT count(1) FROM sqlite_master WHERE type='table' AND name=\"{0}\";";
        private Log _log = new Log("DataProvider");
        public DataProvider()
        {
        }

        /// <summary>
        /// A subclass calls this once its first setup has completed; calling it again leaves the
        /// flag true.
        /// </summary>
        protected void FinishFirstTimeInitialize()
        {
            IsFirstTimeInitilizeFinished = true;
        }

        public void Init(string tableName, string createTableSQL, string dbPath = "")
        {
            throw new NotSupportedException();
        }

        public bool Exec(string sqlAll)
        {
            throw new NotSupportedException();
        }

        public List<object[]> GetList(string sql)
        {
            throw new NotSupportedException();
        }

        public object[] GetRow(string sql)
        {
            throw new NotSupportedException();
        }

        public object GetScalar(string sql)
        {
            throw new NotSupportedException();
        }
    }
}
