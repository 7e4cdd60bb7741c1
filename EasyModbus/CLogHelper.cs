/*
 * Writes log entries into a SQLite database file in a ModBusLog folder beside the application. A
 * single lazily built instance prepares the file when it is constructed. Each Write call checks
 * that logging is switched on, re-runs that preparation if the file is missing or over 30 MB, and
 * inserts one row over a fresh connection. Preparation moves an oversized file aside under an
 * hour-stamped name and creates the table only when no file exists.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SQLite;

namespace EasyModbus
{
    public class CLogHelper
    {
        /// <summary>
        /// The nested class's static field is built on first access, so the constructor and its
        /// database setup run then; the public setter lets callers replace the instance.
        /// </summary>
        public static CLogHelper Instance { get; set; }= GetCLogHelper.CLogHelperInstance;

        static class GetCLogHelper
        {
            public static CLogHelper CLogHelperInstance = new CLogHelper();
        }

        public static string DbFilePath { get; set; } = string.Empty;
        public string DbConnStr { get; set; } = string.Empty;
        private CLogHelper()
        {
            IniDbStructure();
        }
        /// <summary>
        /// Defaults to false, so Write drops every entry until SaveLog is set to true.
        /// </summary>
        private bool saveLog;
        public bool SaveLog
        {
            get { return saveLog; }
            set { saveLog = value; }
        }

        private SQLiteConnection GetConnection(string dbConnStr)
        {
            SQLiteConnection dbConnection = new SQLiteConnection(dbConnStr);
            dbConnection.Open();
            return dbConnection;
        }

        private void IniDbStructure()
        {
            // The folder name is appended directly onto the base directory string, so the
            // resulting path relies on that string ending in a separator.
            DbFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory+"ModBusLog", "LogInfo.db");
            // 定期分割成新数据库便于管理
            if (System.IO.File.Exists(DbFilePath))
            {
                System.IO.FileInfo oldDateDb = new System.IO.FileInfo(DbFilePath);
                // 1024 * 1024 * 30 is 31,457,280 bytes. A larger file is renamed to LogInfoLog
                // plus the current date and hour, so the existence check below fails and a new
                // file with an empty table is created.
                if (oldDateDb.Length > 1024 * 1024 * 30)
                {
                    oldDateDb.MoveTo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DbFilePath), "LogInfoLog" + DateTime.Now.ToString("yyyy-MM-dd HH") + ".db"));
                }
            }

            DbConnStr = "Data Source=" + DbFilePath;
            // An existing file is assumed to already hold the ModBus table; its schema is not
            // checked.
            if (System.IO.File.Exists(DbFilePath))
            {
                return; // db结构已建
            }
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(DbFilePath)))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(DbFilePath));
            }
            using (SQLiteConnection dbConnection = GetConnection(DbConnStr))
            using (SQLiteCommand dbCommand = dbConnection.CreateCommand())
            {
                System.Text.StringBuilder textBuilder = new System.Text.StringBuilder("create table if not exists ModBus(");
                textBuilder.Append("ID integer primary key autoincrement");
                textBuilder.Append(" ,CreateTime datetime");
                textBuilder.Append(" ,Flag nvarchar(8)");
                // SQLite does not enforce declared nvarchar lengths, so an 11-character flag such
                // as "Information" is stored whole despite nvarchar(8).
                textBuilder.Append(" ,Text nvarchar(999)");
                textBuilder.Append(")");
                dbCommand.CommandText = textBuilder.ToString();
                dbCommand.ExecuteNonQuery();
            }
        }

        public void Inner(string content, string source = null)// I 一般提示
        {
            Write("Inner", content, source);
        }
        public void Information(string content, string source = null)// I 一般提示
        {
            Write("Information", content, source);
        }
        public void Error(string content, string source = null)    // E 错误
        {
            Write("Error", content, source);
        }
        public void Warning(string content, string source = null)   // W 警告
        {
            Write("Warning", content, source);
        }

        /// <summary>
        /// 写系统日志
        /// </summary>
        /// <param name="flag">日志标志</param>
        /// <param name="content">日志内容</param>
        /// <param name="source">日志来源</param>
        public void Write(string flag, string content, string source = null)
        {
            if(false == SaveLog)
            {
                return;
            }
            //如果不存在或者超过30M大小，则结构化更新
            if (!System.IO.File.Exists(DbFilePath) || new System.IO.FileInfo(DbFilePath).Length > 1024 * 1024 * 30)
            {
                IniDbStructure();
            }
            using (SQLiteConnection dbConnection = GetConnection(DbConnStr))
            using (SQLiteCommand dbCommand = dbConnection.CreateCommand())
            {
                SQLiteParameterCollection parameters = dbCommand.Parameters;
                dbCommand.CommandText = "insert into ModBus(ID, CreateTime, Flag, Text) values(NULL, @CreateTime, @Flag, @Text)";
                // The local time is stored as culture-formatted text, not as a numeric timestamp.
                parameters.AddWithValue("@CreateTime", DateTime.Now.ToString());
                parameters.AddWithValue("@Flag", flag);
                // The source text is appended with no separator, and a null source adds nothing.
                parameters.AddWithValue("@Text", content+ source);
                // Only the insert is guarded here. A failure while opening the connection above
                // propagates to the caller.
                try
                {
                    //写入数据库
                    dbCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    //无法写入日志
                    Bravevia.Phoenix.LogService.Log.Warning("Bravevia.ModBus_LogHelper_WriteLog" + ex.Message, null);
                }

            }
        }
    }
}
