// Stand-in for Oracle's managed client and server (Oracle.ManagedDataAccess), handing statements to SQLite.
// Change notification: Oracle's server pushes changes of a registered query's table to the client's
// port; here the registration watches that SQLite table for rows with new ROWIDs (inserts) and raises
// OnChange with one detail row per inserted row.
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    [Flags]
    public enum OracleNotificationInfo { Insert = 2, Update = 4, Delete = 8, Alter = 16, Drop = 32, Error = 128, End = 256 }

    public delegate void OnChangeEventHandler(object sender, OracleNotificationEventArgs eventArgs);

    public sealed class OracleNotificationEventArgs : EventArgs
    {
        internal OracleNotificationEventArgs(OracleNotificationInfo info, DataTable details, string[] resourceNames)
        {
            Info = info; Details = details; ResourceNames = resourceNames;
        }
        public OracleNotificationInfo Info { get; }
        /// <summary>Columns ResourceName, Info and Rowid, one row per changed row.</summary>
        public DataTable Details { get; }
        public string[] ResourceNames { get; }
    }

    public sealed class OracleNotificationRequest
    {
        public bool IsNotifiedOnce { get; set; } = true;
        /// <summary>Seconds the registration lives; 0 for no limit.</summary>
        public long Timeout { get; set; }
    }

    public sealed class OracleDependency
    {
        private static readonly List<OracleDependency> registered = new();
        private Timer timer;
        private string dataSource, table;
        private long lastRowid;
        private DateTime? expires;
        private OracleCommand command;

        /// <summary>The client port where notifications arrive (-1: any); set before the first dependency.</summary>
        public static int Port { get; set; } = -1;

        public OracleDependency(OracleCommand cmd)
        {
            cmd.Dependency = this;
            cmd.Notification ??= new OracleNotificationRequest();
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; }
        public bool QueryBasedNotification { get; set; } = true;
        public bool HasChanges { get; private set; }
        public event OnChangeEventHandler OnChange;

        /// <summary>Called when the command runs: the registration starts from the table's current last ROWID.</summary>
        internal void Register(OracleCommand cmd, string sql)
        {
            if (timer != null) return;
            table = Regex.Match(sql, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase) is { Success: true } m ? m.Groups[1].Value.ToUpperInvariant()
                : throw new OracleException(29970, "ORA-29970: Specified registration id does not exist");
            command = cmd;
            dataSource = cmd.Connection.DataSource;
            lastRowid = MaxRowid(cmd.Connection.Sqlite);
            if (cmd.Notification.Timeout > 0) expires = DateTime.Now.AddSeconds(cmd.Notification.Timeout);
            lock (registered) registered.Add(this);
            timer = new Timer(_ => Poll(), null, 500, 500);
        }

        private long MaxRowid(SqliteConnection db)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = $"select coalesce(max(rowid), 0) from {table}";
            return (long)cmd.ExecuteScalar();
        }

        private void Poll()
        {
            if (!Monitor.TryEnter(this)) return;
            try
            {
                if (expires < DateTime.Now) { Stop(); return; }
                var details = new DataTable();
                details.Columns.Add("ResourceName"); details.Columns.Add("Info", typeof(OracleNotificationInfo)); details.Columns.Add("Rowid");
                using (var db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dataSource, Mode = SqliteOpenMode.ReadOnly }.ToString()))
                {
                    db.Open();
                    using var cmd = db.CreateCommand();
                    cmd.CommandText = $"select rowid from {table} where rowid > $last order by rowid";
                    cmd.Parameters.AddWithValue("$last", lastRowid);
                    using var r = cmd.ExecuteReader();
                    while (r.Read())
                    {
                        lastRowid = r.GetInt64(0);
                        details.Rows.Add(table, OracleNotificationInfo.Insert, command.AddRowid ? lastRowid.ToString() : null);
                    }
                }
                if (details.Rows.Count == 0) return;
                HasChanges = true;
                if (command.Notification.IsNotifiedOnce) Stop();
                OnChange?.Invoke(this, new OracleNotificationEventArgs(OracleNotificationInfo.Insert, details, [table]));
            }
            catch (SqliteException) { } // the file is busy or gone: try again on the next tick
            finally { Monitor.Exit(this); }
        }

        private void Stop()
        {
            timer?.Dispose();
            lock (registered) registered.Remove(this);
        }
    }
}
