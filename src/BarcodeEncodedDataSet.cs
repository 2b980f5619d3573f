/*
 * Keeps scans in memory and moves them to and from an SQLite file. BarcodeEncodedDataSet owns two
 * typed tables. ScanDataTable builds each of them from a CRTN_TS timestamp column plus a list of
 * length-limited string columns, and each table makes its own row class through the builder
 * delegate it passes in. One TableAdapter subclass per table reads the newest row into a table,
 * inserts the rows added to the dataset under the same table name, and deletes rows from before
 * today. Adapters find their dataset table by name, so the names given to ScanDataTable and to
 * TableAdapter must match each other and the SQLite tables.
 */
using System;
using System.Data;
using Mono.Data.Sqlite;

namespace BCEngine
{
    /// <summary>
    /// The scans: FT_CAB_CARD for registrations, cab cards and VINs, FT_DL for driver's licences.
    /// The parser cuts content to each column's MaxLength.
    /// </summary>
    public class BarcodeEncodedDataSet : DataSet
    {
        /// <summary>
        /// Both tables are created with the dataset and added to Tables in the constructor, and the
        /// properties return these same instances.
        /// </summary>
        private FT_CAB_CARDDataTable tableFT_CAB_CARD = new FT_CAB_CARDDataTable();
        private FT_DLDataTable tableFT_DL = new FT_DLDataTable();

        public BarcodeEncodedDataSet()
        {
            DataSetName = "BarcodeEncodedDataSet";
            // TableAdapter.Update looks tables up by name in Tables, so each table must be added
            // here under the name its adapter uses.
            Tables.Add(tableFT_CAB_CARD);
            Tables.Add(tableFT_DL);
        }

        public FT_CAB_CARDDataTable FT_CAB_CARD
        {
            get { return tableFT_CAB_CARD; }
        }

        public FT_DLDataTable FT_DL
        {
            get { return tableFT_DL; }
        }

        /// <summary>
        /// A scan table: CRTN_TS, then string columns by name and MaxLength, with typed rows.
        /// </summary>
        public class ScanDataTable<TRow> : DataTable where TRow : DataRow
        {
            /// <summary>
            /// Makes the typed row, and NewRowFromBuilder calls it for every row the table creates,
            /// so NewRow returns TRow.
            /// </summary>
            private Func<DataRowBuilder, TRow> newRow;

            /// <summary>
            /// namesAndLengths alternates a column name and its MaxLength, so it needs pairs of a
            /// string then an int. An odd count throws IndexOutOfRangeException and a wrong type
            /// throws InvalidCastException. For example ("IIN", 6) adds a string column IIN limited
            /// to 6 characters.
            /// </summary>
            protected ScanDataTable(string name, Func<DataRowBuilder, TRow> rowFromBuilder, params object[] namesAndLengths) : base(name)
            {
                newRow = rowFromBuilder;
                // CRTN_TS always comes first, ahead of the listed columns, and FillByLastRecord
                // and DeleteUntilYesterday order and filter by it.
                Columns.Add("CRTN_TS", typeof(DateTime));
                for (int i = 0; i < namesAndLengths.Length; i += 2)
                    Columns.Add((string)namesAndLengths[i], typeof(string)).MaxLength = (int)namesAndLengths[i + 1];
            }

            /// <summary>
            /// Tells DataTable which row class its rows have, matching what NewRowFromBuilder
            /// returns.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return newRow(builder);
            }
        }

        /// <summary>
        /// Registration, cab card and VIN scans share these twelve columns, so a row leaves the
        /// columns of other kinds null; the tests read MAN as DBNull for a registration and VAD as
        /// DBNull for a cab card.
        /// </summary>
        public class FT_CAB_CARDDataTable : ScanDataTable<FT_CAB_CARDRow>
        {
            public FT_CAB_CARDDataTable() : base("FT_CAB_CARD", builder => new FT_CAB_CARDRow(builder),
                "SCAN_STTS_CD", 1, "REG_TYP_CD", 1, "IIN", 6, "IIN_JUR", 2, "VAD", 17,
                "MAA", 35, "MAN", 8, "RBC", 10, "RBD", 35, "RBE", 35, "VAK", 4, "VAL", 2) { }

            /// <summary>
            /// The cast holds because NewRow goes through NewRowFromBuilder, which the constructor
            /// wired to the FT_CAB_CARDRow constructor.
            /// </summary>
            public FT_CAB_CARDRow NewFT_CAB_CARDRow()
            {
                return (FT_CAB_CARDRow)NewRow();
            }
        }

        public class FT_DLDataTable : ScanDataTable<FT_DLRow>
        {
            public FT_DLDataTable() : base("FT_DL", builder => new FT_DLRow(builder),
                "SCAN_STTS_CD", 1, "IIN", 6, "IIN_JUR", 2, "DCS", 40, "DCT", 80, "DAG", 35, "DAI", 20, "DAJ", 2) { }

            public FT_DLRow NewFT_DLRow()
            {
                return (FT_DLRow)NewRow();
            }
        }

        public class FT_CAB_CARDRow : DataRow
        {
            internal FT_CAB_CARDRow(DataRowBuilder builder) : base(builder) { }
        }

        public class FT_DLRow : DataRow
        {
            internal FT_DLRow(DataRowBuilder builder) : base(builder) { }
        }
    }
}

namespace BCEngine.BarcodeEncodedDataSetTableAdapters
{
    /// <summary>
    /// Reads and stores one table of BarcodeEncoded.mdb, an SQLite file made from
    /// BarcodeEncoded.sql.
    /// </summary>
    public class TableAdapter
    {
        private string tableName;
        /// <summary>
        /// The Data Source is relative, so the file is resolved against the process's current
        /// directory. Each adapter has its own connection: the data adapters open and close it
        /// themselves, and DeleteUntilYesterday opens it explicitly.
        /// </summary>
        private SqliteConnection connection = new SqliteConnection("Data Source=BarcodeEncoded.mdb");

        protected TableAdapter(string table)
        {
            tableName = table;
        }

        public SqliteConnection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Fills the table with the newest row by CRTN_TS.
        /// </summary>
        public int FillByLastRecord(DataTable table)
        {
            // Newest first, one row: if rows were created at 09:00 and 10:00, the table gets the
            // 10:00 row. An empty SQLite table adds nothing, and 0 is returned.
            SqliteDataAdapter adapter = new SqliteDataAdapter("SELECT * FROM " + tableName + " ORDER BY CRTN_TS DESC LIMIT 1", connection);
            // Clearing first keeps the table down to this one row, with nothing left from an
            // earlier call.
            table.Clear();
            return adapter.Fill(table);
        }

        /// <summary>
        /// Stores the rows added to the dataset's table.
        /// </summary>
        public int Update(BarcodeEncodedDataSet dataSet)
        {
            // The SELECT gives the command builder the table's columns to build the INSERT from.
            SqliteDataAdapter adapter = new SqliteDataAdapter("SELECT * FROM " + tableName, connection);
            SqliteCommandBuilder builder = new SqliteCommandBuilder(adapter);
            // Only InsertCommand is set, so only rows in the Added state can be stored.
            adapter.InsertCommand = builder.GetInsertCommand();
            // Finds the dataset's table by tableName and returns the number of rows stored.
            return adapter.Update(dataSet, tableName);
        }

        /// <summary>
        /// Deletes the rows created before today.
        /// </summary>
        protected int DeleteUntilYesterday()
        {
            // CRTN_TS below midnight today keeps all of today's rows: a row one second before
            // midnight goes, and a row at midnight stays.
            SqliteCommand command = new SqliteCommand("DELETE FROM " + tableName + " WHERE CRTN_TS < @today", connection);
            command.Parameters.AddWithValue("@today", DateTime.Today);
            // ExecuteNonQuery needs an open connection, and the finally closes it even when the
            // delete throws.
            connection.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }
    }

    public class FT_CAB_CARDTableAdapter : TableAdapter
    {
        public FT_CAB_CARDTableAdapter() : base("FT_CAB_CARD") { }

        public int DeleteCabcardUntilYesterday()
        {
            return DeleteUntilYesterday();
        }
    }

    public class FT_DLTableAdapter : TableAdapter
    {
        public FT_DLTableAdapter() : base("FT_DL") { }

        public int DeleteDLUntilYesterday()
        {
            return DeleteUntilYesterday();
        }
    }
}
