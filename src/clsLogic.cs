/*
 * Checks input files against the template header and merges the accepted ones. LoadTemplate fills
 * the template column list. Each ColumnValidation call reads a file, taking CSV lines as they
 * stand and converting Excel sheets to CSV lines, then compares its header with the template and,
 * on a match, queues its lines in dictFileData under the file name. MoveFile drops a file's entry
 * if the move fails, and GenerateOutput writes every queued list to one timestamped CSV.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;

namespace AlreZo
{
    class clsLogic
    {
        /// <summary>
        /// Template header names in order, filled by LoadTemplate and read by every validation.
        /// </summary>
        List<string> lstTemplateColns = new List<string>();
        /// <summary>
        /// Lines of accepted files keyed by file name; only the first entry keeps its header line.
        /// </summary>
        Dictionary<string, List<string>> dictFileData = new Dictionary<string, List<string>>();

        internal bool LoadTemplate()
        {
            try
            {
                // Only the first line is split on commas, with no quote handling or trimming. An
                // empty template gives null here, so Split throws and the run stops before any
                // file is read.
                lstTemplateColns = File.ReadLines(clsSettings.Instance.Template).FirstOrDefault().Split(',').ToList();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        internal Dictionary<bool?, List<string>> ColumnValidation(FileInfo objFile)
        {
            try
            {
                return FileColValidation(objFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        internal void MoveFile(FileInfo objFile, string strDestination)
        {
            try
            {
                // Each move makes or reuses a folder named for the current second, so files moved
                // over several seconds of one run land in different folders.
                strDestination = Path.Combine(strDestination, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
                if (!Directory.Exists(strDestination)) Directory.CreateDirectory(strDestination);

                File.Move(objFile.FullName, Path.Combine(strDestination, objFile.Name));
            }
            catch (Exception ex)
            {
                // A file that can't be moved stays in Input, so its queued rows are dropped and it
                // is merged only on the run that moves it.
                dictFileData.Remove(objFile.Name);
                throw ex;
            }
        }
        internal void GenerateOutput()
        {
            try
            {
                // With nothing queued, no output file is created and only a log entry is written.
                if (dictFileData == null || dictFileData.Count <= 0)
                {
                    clsLog.WriteException("File is not available for merging.");
                    return;
                }

                string strFileNm = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                string strPath = Path.Combine(clsSettings.Instance.Output, strFileNm);
                if (!Directory.Exists(strPath)) Directory.CreateDirectory(strPath);

                strPath = Path.Combine(strPath, strFileNm + ".csv");
                if (!File.Exists(strPath)) File.WriteAllText(strPath, "");

                // Each file's lines are appended in turn, with no quoting or parsing: Excel rows
                // were already converted and CSV rows are copied as read.
                foreach (KeyValuePair<string, List<string>> item in dictFileData)
                {
                    File.AppendAllLines(strPath, item.Value);
                }

                Console.WriteLine("Merging completed");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region Private Methods
        private Dictionary<bool?, List<string>> FileColValidation(FileInfo objFile)
        {
            try
            {
                List<string> lstReasons = new List<string>();
                Dictionary<bool?, List<string>> dict = new Dictionary<bool?, List<string>>();
                List<string> lstFileData = new List<string>();

                // An empty CSV, or any other extension, leaves the list empty, so FirstOrDefault
                // gives null and Split throws.
                if (objFile.Extension.ToUpper() == ".CSV") lstFileData = GetCSVData(objFile);
                else if (objFile.Extension.ToUpper() == ".XLSX" || objFile.Extension.ToUpper() == ".XLS") lstFileData = GetExcelData(objFile);

                List<string> lstFileColns = lstFileData.FirstOrDefault().Split(',').ToList();
                // Counts are compared first, and only equal counts lead to a comparison by
                // position, exact and case-sensitive. For example, template A,B,C against file
                // A,C,B gives two reasons, one for B and one for C.
                if (lstFileColns.Count < lstTemplateColns.Count)
                {
                    lstReasons.Add("Some columns are not available in file.");
                }
                else if (lstFileColns.Count > lstTemplateColns.Count)
                {
                    lstReasons.Add("Extra columns are available in file.");
                }
                else
                {
                    for (int i = 0; i < lstFileColns.Count; i++)
                    {
                        if (lstFileColns[i] != lstTemplateColns[i])
                        {
                            lstReasons.Add("Either column ('" + lstTemplateColns[i] + "') is not available or it's position is not correct");
                        }
                    }
                }

                if (lstReasons.Count > 0)
                {
                    dict.Add(false, lstReasons);
                }

                if (lstReasons.Count <= 0)
                {
                    // Every accepted file after the first loses its header line, so only the first
                    // queued file gives the output a header.
                    if (dictFileData != null && dictFileData.Count > 0)
                        lstFileData.RemoveAt(0);

                    dictFileData.Add(objFile.Name, lstFileData);
                    dict.Add(true, lstReasons);
                }

                return dict;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private List<string> GetCSVData(FileInfo objFile)
        {
            try
            {
                return File.ReadLines(objFile.FullName).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private List<string> GetExcelData(FileInfo objFile)
        {
            try
            {
                return ConvertDataTableToCSV(ReadExcel(objFile));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private DataTable ReadExcel(FileInfo objFile)
        {
            try
            {
                string conString = string.Empty;
                DataTable dtExcel = new DataTable();

                // The .xls match ignores case and uses Jet; every other extension, .xlsx included,
                // uses ACE. HDR=Yes takes the first sheet row as column names, and IMEX=1 reads
                // mixed-type columns as text.
                if (objFile.Extension.ToLower().CompareTo(".xls") == 0) conString = "provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + objFile.FullName + ";Extended Properties='Excel 8.0;HDR=Yes;IMEX=1';";
                else conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + objFile.FullName + ";Extended Properties='Excel 12.0;HDR=Yes;IMEX=1';";

                using (OleDbConnection conn = new OleDbConnection(conString))
                {
                    conn.Open();
                    DataTable dtExcelSchema;
                    dtExcelSchema = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    // Only the first table in the schema list is read, and other sheets are
                    // ignored. A closing bracket in the name is doubled so the bracketed name
                    // stays valid in the query.
                    string sheetName = dtExcelSchema.Rows[0].Field<String>("TABLE_NAME");
                    OleDbDataAdapter da = new OleDbDataAdapter("select * from [" + sheetName.Replace("]", "]]") + "]", conn);
                    da.Fill(dtExcel);
                }

                return dtExcel;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private List<string> ConvertDataTableToCSV(DataTable dt)
        {
            try
            {
                List<string> lstData = new List<string>();

                string[] columnNames = dt.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
                // Column names are joined without quoting, so validation splits them just as it
                // splits a CSV header.
                lstData.Add(String.Join(",", columnNames));

                foreach (DataRow row in dt.Rows)
                {
                    // Fields containing a comma, quote or line break are quoted, with embedded quotes
                    // doubled. For example, a,"b" becomes "a,""b""". Null cells become empty strings.
                    string[] fields = row.ItemArray.Select(field => (field.ToString().IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + field.ToString().Replace("\"", "\"\"") + "\"" : field.ToString())).ToArray();
                    lstData.Add(String.Join(",", fields));
                }

                return lstData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
