/*
 * Runs one merge pass: it reads the template header, checks each .csv, .xlsx or .xls file in Input
 * against it, and moves accepted files to Processed_files and rejected ones to Not_merged, logging
 * the reasons. It then writes all accepted rows to one output CSV. Accepted rows are held in the
 * clsLogic instance, so LoadTemplate must run first and GenerateOutput last.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace AlreZo
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                clsLogic objLogic = new clsLogic();
                Console.WriteLine("Collecting columns from template...");
                objLogic.LoadTemplate();

                string[] extensions = new[] { ".csv", ".xlsx", ".xls" };
                // The extension match ignores case, and only files directly in Input are listed.
                FileInfo[] objFiles = new DirectoryInfo(clsSettings.Instance.Input).GetFiles().Where(f => extensions.Contains(f.Extension.ToLower())).ToArray();
                Console.WriteLine("Collecting data from input files for merging...");

                int count = 0;
                foreach (FileInfo objFile in objFiles)
                {
                    try
                    {
                        Console.WriteLine(Convert.ToString(++count) + ":" + objFile.Name);
                        // The result holds one entry: true with an empty list, or false with the
                        // reasons. HasValue covers an empty result, whose key defaults to null.
                        var dict = objLogic.ColumnValidation(objFile).FirstOrDefault();
                        if (dict.Key.HasValue)
                        {
                            if (dict.Key.Value) { objLogic.MoveFile(objFile, clsSettings.Instance.ProcessedFiles); }
                            else if (dict.Value.Count > 0)
                            {
                                objLogic.MoveFile(objFile, clsSettings.Instance.NotMerged);
                                foreach (string item in dict.Value)
                                {
                                    clsLog.WriteException(item, objFile.Name);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure, such as an empty file or a failed move, is logged with the
                        // file name, the file stays where it is and the loop goes on.
                        clsLog.WriteException(ex.Message, objFile.Name);
                    }
                }

                Console.WriteLine("Merging started");
                objLogic.GenerateOutput();
            }
            catch (Exception ex)
            {
                clsLog.WriteException(ex.Message);
            }
            finally
            {
                // Pauses ten seconds before the process exits, whether the run succeeded or
                // failed.
                Thread.Sleep(10000);
            }
        }
    }
}
