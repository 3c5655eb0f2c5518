/*
 * Gives the SQLite Entity table a typed DataTable and DataRow pair, and provides table adapters
 * that run hand-written SQL through the Sql helper. EntityTableAdapter.Select joins a fixed column
 * list with a WHERE fragment and appends ORDER BY ID. It fills a new EntityDataTable each time,
 * and the table's row-factory overrides make every filled row an EntityRow. All values are bound
 * by position as @p0, @p1 and so on. Each adapter runs on its own Connection property, and
 * TableAdapterManager only holds the adapters and a connection without passing the connection
 * between them. Update writes a row back by its ID and then accepts its changes, while Insert and
 * the Delete methods take plain values.
 */
using BelveVo.Database;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace SkyPath
{
    /// <summary>
    /// Typed view of the Entity table: one row per file or folder the sync knows about.
    /// </summary>
    public partial class SkypathDataSet : DataSet
    {
        public class EntityDataTable : DataTable, IEnumerable<EntityRow>
        {
            public EntityDataTable() : base("Entity")
            {
                // ID is the primary key, so Rows.Find can look a row up by ID and a filled table
                // holds each ID once.
                var id = Columns.Add("ID", typeof(long));
                id.AutoIncrement = true;
                id.AllowDBNull = false;
                Columns.Add("LocalName", typeof(string));
                Columns.Add("RemoteName", typeof(string));
                // Type and State hold raw numbers; the file queries compare Type with the numeric
                // value of DB.DB_FileObjectType.File.
                Columns.Add("Type", typeof(long));
                Columns.Add("State", typeof(long));
                Columns.Add("LocalSize", typeof(long));
                Columns.Add("RemoteSize", typeof(long));
                Columns.Add("MediaID", typeof(long));
                Columns.Add("FolderID", typeof(long));
                PrimaryKey = new[] { id };
            }

            public int Count { get { return Rows.Count; } }

            /// <summary>
            /// The index is a position in Rows, not an ID; tables from Select are ordered by ID, so
            /// index 0 holds the smallest ID returned.
            /// </summary>
            public EntityRow this[int index] { get { return (EntityRow)Rows[index]; } }

            /// <summary>
            /// Together with NewRowFromBuilder this makes the DataTable create EntityRow for every
            /// row, including rows added by Fill, so the casts in the indexer and the enumerator
            /// hold.
            /// </summary>
            protected override Type GetRowType() { return typeof(EntityRow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EntityRow(builder); }

            public IEnumerator<EntityRow> GetEnumerator()
            {
                foreach (DataRow row in Rows) yield return (EntityRow)row;
            }

            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        /// <summary>
        /// Text columns read as null when empty in the database; MediaID and FolderID must be
        /// checked with their Is...Null method before reading.
        /// </summary>
        public class EntityRow : DataRow
        {
            /// <summary>
            /// The constructor is internal, so rows come only from the table, through NewRow or
            /// Fill.
            /// </summary>
            internal EntityRow(DataRowBuilder builder) : base(builder) { }

            public long ID { get { return (long)this["ID"]; } }
            /// <summary>
            /// The getter uses "as string", so DBNull reads as null; the setter turns null back
            /// into DBNull, so Update stores SQL NULL.
            /// </summary>
            public string LocalName { get { return this["LocalName"] as string; } set { this["LocalName"] = (object)value ?? DBNull.Value; } }
            public string RemoteName { get { return this["RemoteName"] as string; } set { this["RemoteName"] = (object)value ?? DBNull.Value; } }
            /// <summary>
            /// The long getters unbox directly, so a DBNull in any of these columns throws
            /// InvalidCastException; only MediaID and FolderID have an Is...Null check.
            /// </summary>
            public long Type { get { return (long)this["Type"]; } set { this["Type"] = value; } }
            public long State { get { return (long)this["State"]; } set { this["State"] = value; } }
            public long LocalSize { get { return (long)this["LocalSize"]; } set { this["LocalSize"] = value; } }
            public long RemoteSize { get { return (long)this["RemoteSize"]; } set { this["RemoteSize"] = value; } }
            /// <summary>
            /// The setter takes a plain long, so clearing the column needs row["MediaID"] =
            /// DBNull.Value.
            /// </summary>
            public long MediaID { get { return (long)this["MediaID"]; } set { this["MediaID"] = value; } }
            public long FolderID { get { return (long)this["FolderID"]; } set { this["FolderID"] = value; } }

            public bool IsMediaIDNull() { return IsNull("MediaID"); }
            public bool IsFolderIDNull() { return IsNull("FolderID"); }
        }
    }
}

namespace SkyPath.SkypathDataSetTableAdapters
{
    internal static class Sql
    {
        /// <summary>
        /// Values are bound in order as @p0, @p1, ...; a null value is bound as NULL.
        /// </summary>
        internal static SQLiteCommand Command(SQLiteConnection connection, string text, params object[] values)
        {
            var command = new SQLiteCommand(text, connection);
            // Each value gets the name "@p" plus its position, so the SQL text must use the same
            // numbering; a C# null is sent as DBNull and is stored as NULL.
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return command;
        }

        internal static int Execute(SQLiteConnection connection, string text, params object[] values)
        {
            // Returns the affected-row count from ExecuteNonQuery, and the command is disposed
            // once it has run.
            using (var command = Command(connection, text, values)) return command.ExecuteNonQuery();
        }
    }

    public class TableAdapterManager : System.ComponentModel.Component
    {
        public EntityTableAdapter EntityTableAdapter { get; set; }
        public EntityTypeTableAdapter EntityTypeTableAdapter { get; set; }
        public FSOStateTableAdapter FSOStateTableAdapter { get; set; }
        public SQLiteConnection Connection { get; set; }
    }

    public class EntityTableAdapter
    {
        /// <summary>
        /// The text ends in "WHERE ", so every query built from it needs a condition; the column
        /// order matches the columns of EntityDataTable.
        /// </summary>
        private const string SelectAll = "SELECT ID, LocalName, RemoteName, Type, State, LocalSize, RemoteSize, MediaID, FolderID FROM Entity WHERE ";
        private const long FileType = (long)DB.DB_FileObjectType.File;

        public SQLiteConnection Connection { get; set; }

        private SkypathDataSet.EntityDataTable Select(string where, params object[] values)
        {
            var table = new SkypathDataSet.EntityDataTable();
            using (var command = Sql.Command(Connection, SelectAll + where + " ORDER BY ID", values))
            using (var adapter = new SQLiteDataAdapter(command)) adapter.Fill(table);
            return table;
        }

        /// <summary>
        /// A null mediaID or folderID is stored as NULL. The result is the affected-row count, not
        /// the new ID.
        /// </summary>
        public int Insert(string localName, string remoteName, long type, long state, long localSize, long remoteSize, long? mediaID, long? folderID)
        {
            return Sql.Execute(Connection, "INSERT INTO Entity (LocalName, RemoteName, Type, State, LocalSize, RemoteSize, MediaID, FolderID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                localName, remoteName, type, state, localSize, remoteSize, mediaID, folderID);
        }

        /// <summary>
        /// Writes every column of the row back by its ID and marks the row unchanged.
        /// </summary>
        public int Update(SkypathDataSet.EntityRow row)
        {
            // This reads the raw column values, not the typed properties, so NULL columns are
            // written back as NULL and do not throw. The values @p0 to @p7 follow the column
            // order, and @p8 is the ID.
            int result = Sql.Execute(Connection, "UPDATE Entity SET LocalName = @p0, RemoteName = @p1, Type = @p2, State = @p3, LocalSize = @p4, RemoteSize = @p5, MediaID = @p6, FolderID = @p7 WHERE ID = @p8",
                row["LocalName"], row["RemoteName"], row["Type"], row["State"], row["LocalSize"], row["RemoteSize"], row["MediaID"], row["FolderID"], row.ID);
            // This runs even when no row had the ID and the result is 0. If Execute throws, it
            // does not run and the row keeps its pending changes.
            row.AcceptChanges();
            return result;
        }

        public int Delete(long id)
        {
            return Sql.Execute(Connection, "DELETE FROM Entity WHERE ID = @p0", id);
        }

        public SkypathDataSet.EntityDataTable GetDataByID(long id)
        {
            // The table holds zero rows or one row.
            return Select("ID = @p0", id);
        }

        public SkypathDataSet.EntityDataTable GetDataByFolderID(long? folderID, long type)
        {
            // A null folderID binds NULL, and "FolderID = NULL" is never true in SQL, so the table
            // is empty; the same holds for the null cases of GetDataByMediaID and
            // DeleteEntriesByFolderID.
            return Select("FolderID = @p0 AND Type = @p1", folderID, type);
        }

        public SkypathDataSet.EntityDataTable GetDataByLocalNameAndType(string localName, long type)
        {
            return Select("LocalName = @p0 AND Type = @p1", localName, type);
        }

        public SkypathDataSet.EntityDataTable GetFileDataByLocalName(string localName)
        {
            return Select("LocalName = @p0 AND Type = @p1", localName, FileType);
        }

        public SkypathDataSet.EntityDataTable GetFileDataByRemoteName(string remoteName)
        {
            return Select("RemoteName = @p0 AND Type = @p1", remoteName, FileType);
        }

        public SkypathDataSet.EntityDataTable GetDataByMediaID(long? mediaID)
        {
            return Select("MediaID = @p0", mediaID);
        }

        public int DeleteEntriesByFolderID(long? folderID)
        {
            return Sql.Execute(Connection, "DELETE FROM Entity WHERE FolderID = @p0", folderID);
        }

        /// <summary>
        /// Replaces the leading oldPrefix of LocalName with newPrefix on the rows of the folder
        /// whose name starts with oldPrefix.
        /// </summary>
        public int UpdateLocalNameForFolder(string oldPrefix, string newPrefix, long? folderID)
        {
            // With oldPrefix "C:\A", newPrefix "D:\B" and LocalName "C:\A\x.txt", the first 4
            // characters match and the name becomes "D:\B" plus "\x.txt". The match is by
            // characters, so "C:\AB\y" also becomes "D:\BB\y". An empty oldPrefix matches every
            // row of the folder, and each name gets newPrefix in front.
            return Sql.Execute(Connection, "UPDATE Entity SET LocalName = @p1 || substr(LocalName, length(@p0) + 1) WHERE FolderID = @p2 AND substr(LocalName, 1, length(@p0)) = @p0",
                oldPrefix, newPrefix, folderID);
        }

        public int DeleteEntitiesNotInStates(params long[] states)
        {
            var names = new string[states.Length];
            // The values are copied into an object[] because a long[] passed to params object[]
            // would be bound as one single value.
            var values = new object[states.Length];
            for (int i = 0; i < states.Length; i++) { names[i] = "@p" + i; values[i] = states[i]; }
            // States (2, 5) give "State NOT IN (@p0, @p1)". SQLite accepts an empty list, so
            // calling this with no states deletes every row. Rows with a NULL State are kept when
            // the list is not empty.
            return Sql.Execute(Connection, "DELETE FROM Entity WHERE State NOT IN (" + string.Join(", ", names) + ")", values);
        }
    }

    public class EntityTypeTableAdapter
    {
        public SQLiteConnection Connection { get; set; }

        /// <summary>
        /// The ID is given explicitly, so inserting an ID that already exists fails if ID is the
        /// table's key.
        /// </summary>
        public int Insert(long id, string name)
        {
            return Sql.Execute(Connection, "INSERT INTO EntityType (ID, Name) VALUES (@p0, @p1)", id, name);
        }
    }

    public class FSOStateTableAdapter
    {
        public SQLiteConnection Connection { get; set; }

        public int Insert(long id, string name)
        {
            return Sql.Execute(Connection, "INSERT INTO FSOState (ID, Name) VALUES (@p0, @p1)", id, name);
        }
    }
}
