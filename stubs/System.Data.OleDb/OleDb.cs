// Stand-in for the OLE DB Excel providers that clsLogic.ReadExcel opens (Microsoft.ACE.OLEDB.12.0
// for .xlsx, Microsoft.Jet.OLEDB.4.0 for .xls), which are Windows components. It holds only the
// members clsLogic calls; the workbook is read with ExcelDataReader. A sheet is read as the
// connection strings clsLogic passes ask (HDR=Yes;IMEX=1): row 1 names the columns, every value
// comes as text and an empty cell is DBNull.
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("0b6f6a2e-2f3c-4a53-9d8e-5d0c8a1f7e31");
    }

    public sealed class OleDbConnection : IDisposable
    {
        static OleDbConnection()
        {
            // .xls workbooks keep their text in code pages that .NET leaves out by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        readonly string dataSource;
        Stream stream;
        internal IExcelDataReader Reader { get; private set; }

        public OleDbConnection(string connectionString)
        {
            dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        public void Open()
        {
            stream = File.OpenRead(dataSource);
            Reader = ExcelReaderFactory.CreateReader(stream);
        }

        /// <summary>
        /// Answers OleDbSchemaGuid.Tables only: one row for each worksheet, named as the providers
        /// name sheets, with "$" after the sheet's name.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables) throw new NotSupportedException("Only OleDbSchemaGuid.Tables is supported.");

            DataTable dtSchema = new DataTable();
            dtSchema.Columns.Add("TABLE_NAME");
            Reader.Reset();
            do { dtSchema.Rows.Add(Reader.Name + "$"); } while (Reader.NextResult());

            return dtSchema;
        }

        public void Dispose()
        {
            Reader?.Dispose();
            stream?.Dispose();
        }
    }

    public sealed class OleDbDataAdapter
    {
        readonly string selectCommandText;
        readonly OleDbConnection selectConnection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            this.selectCommandText = selectCommandText;
            this.selectConnection = selectConnection;
        }

        /// <summary>
        /// Fills the table from the sheet named between the brackets of "select * from [Sheet$]",
        /// where "]]" stands for "]".
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            int start = selectCommandText.IndexOf('[') + 1;
            string tableName = selectCommandText.Substring(start, selectCommandText.LastIndexOf(']') - start).Replace("]]", "]");
            string sheetName = tableName.EndsWith("$") ? tableName.Substring(0, tableName.Length - 1) : tableName;

            IExcelDataReader reader = selectConnection.Reader;
            reader.Reset();
            while (reader.Name != sheetName)
            {
                if (!reader.NextResult()) throw new InvalidOperationException("The table '" + tableName + "' does not exist.");
            }

            int rows = 0;
            if (!reader.Read()) return rows;
            for (int i = 0; i < reader.FieldCount; i++) dataTable.Columns.Add(Text(reader.GetValue(i)));

            while (reader.Read())
            {
                object[] values = new object[dataTable.Columns.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    object value = reader.GetValue(i);
                    values[i] = value == null ? DBNull.Value : Text(value);
                }
                dataTable.Rows.Add(values);
                rows++;
            }

            return rows;
        }

        static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
