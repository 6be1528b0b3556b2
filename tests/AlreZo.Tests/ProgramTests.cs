/*
 * Runs the program's real entry point against a folder layout rebuilt before each test, then
 * checks where each input file ended up and what went into the log and the merged output.
 * FolderTests wipes and recreates the working folders and template in its constructor, so xUnit's
 * fresh instance per test gives each test the same starting state. ProgramTests drives whole runs
 * through RunProgram. ValidationRuleTests calls clsLogic directly, and LoadTemplate must come
 * before ColumnValidation and GenerateOutput.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// The program works in the folder beside the test assembly, which every test shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlreZo.Tests
{
    /// <summary>
    /// Lays out the folders that the program reads beside the test assembly, as a user would beside
    /// the built program, and starts the program the way it is started.
    /// </summary>
    public abstract class FolderTests
    {
        protected static readonly string AppPath = AppDomain.CurrentDomain.BaseDirectory;

        protected FolderTests()
        {
            // Clears what earlier runs left behind. Only Input is recreated, so a folder the
            // program never made stays absent and FilesIn returns an empty array for it.
            foreach (string folder in new[] { "Input", "Log", "Not_merged", "Output", "Processed_files" })
                if (Directory.Exists(Path.Combine(AppPath, folder))) Directory.Delete(Path.Combine(AppPath, folder), true);
            Directory.CreateDirectory(Path.Combine(AppPath, "Input"));
            // The template is rewritten for every test because the missing-template case deletes
            // it. Its header is the column order every batch is checked against.
            File.WriteAllText(Path.Combine(AppPath, "BatchHeader_Template.csv"), "BatchId,Name,Qty\r\n");
        }

        protected static string Input(string name, string text)
        {
            string path = Path.Combine(AppPath, "Input", name);
            File.WriteAllText(path, text);
            return path;
        }

        protected static void RunProgram()
        {
            // Calls Main in this process with an empty argument array, so console redirection and
            // the shared folders apply to the run.
            typeof(clsLogic).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        /// <summary>The files under a folder, as "stamp/name" paths.</summary>
        protected static string[] FilesIn(string folder)
        {
            string root = Path.Combine(AppPath, folder);
            if (!Directory.Exists(root)) return new string[0];
            // Paths are relative to the folder and sorted, so a stamped subfolder shows up as
            // "stamp/name" and comparisons don't depend on enumeration order.
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f)).OrderBy(f => f).ToArray();
        }

        protected static string[] Names(string folder)
        {
            return FilesIn(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        protected static string LogText()
        {
            return string.Concat(FilesIn("Log").Select(f => File.ReadAllText(Path.Combine(AppPath, "Log", f))));
        }

        protected static string[] MergedLines()
        {
            // Fails unless the run wrote exactly one file under Output.
            string merged = Assert.Single(FilesIn("Output"));
            string stamp = Path.GetDirectoryName(merged);
            // The merged file must be named after its folder, as "stamp/stamp.csv".
            Assert.Equal(Path.Combine(stamp, stamp + ".csv"), merged);
            return File.ReadAllLines(Path.Combine(AppPath, "Output", merged));
        }
    }

    public class ProgramTests : FolderTests
    {
        [Fact]
        public void MatchingCsvBatchesAreMovedAndMergedUnderOneHeader()
        {
            Input("a.csv", "BatchId,Name,Qty\nA1,Anna,1\nA2,Ben,2\n");
            Input("b.csv", "BatchId,Name,Qty\r\nB1,Carl,3\r\n");
            // One second is taken off because the stamp drops fractions. A run starting at 10.7 s
            // is stamped 10 s, which would fall before an unadjusted start.
            DateTime start = DateTime.Now.AddSeconds(-1);

            RunProgram();

            Assert.Equal(new[] { "a.csv", "b.csv" }, Names("Processed_files"));
            Assert.Empty(FilesIn("Input"));
            string[] lines = MergedLines();
            Assert.Equal("BatchId,Name,Qty", lines[0]);
            // Only the header's place is fixed. Rows are sorted because their order across files
            // isn't asserted.
            Assert.Equal(new[] { "A1,Anna,1", "A2,Ben,2", "B1,Carl,3" }, lines.Skip(1).OrderBy(l => l));
            // The run is stamped with its start on the 24-hour clock.
            DateTime stamp = DateTime.ParseExact(Path.GetDirectoryName(FilesIn("Output")[0]), "yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            Assert.InRange(stamp, start, start.AddSeconds(5));
        }

        [Fact]
        public void MismatchedBatchesAreMovedToNotMergedAndTheirReasonsLogged()
        {
            // Each file breaks a different rule: a missing column, an extra column, and two
            // columns swapped.
            Input("fewer.csv", "BatchId,Name\nC1,Dora\n");
            Input("more.csv", "BatchId,Name,Qty,Extra\nC2,Emil,1,x\n");
            Input("swapped.csv", "BatchId,Qty,Name\nC3,4,Fay\n");
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try { RunProgram(); }
            finally { Console.SetOut(console); }

            Assert.Equal(new[] { "fewer.csv", "more.csv", "swapped.csv" }, Names("Not_merged"));
            string log = LogText();
            Assert.Contains("FileName:fewer.csv\nLog:Some columns are not available in file.", log);
            Assert.Contains("FileName:more.csv\nLog:Extra columns are available in file.", log);
            // A swapped pair produces one entry for each misplaced column.
            Assert.Contains("FileName:swapped.csv\nLog:Either column ('Name') is not available or it's position is not correct", log);
            Assert.Contains("FileName:swapped.csv\nLog:Either column ('Qty') is not available or it's position is not correct", log);
            // The reasons are also written to the console, captured here through the redirected
            // writer.
            Assert.Contains("Log:Extra columns are available in file.", printed.ToString());
        }

        [Fact]
        public void ExcelBatchesAreMergedBesideCsvOrRejected()
        {
            // Workbooks are copied from the Data folder beside the test assembly.
            foreach (string name in new[] { "good.xlsx", "good.xls", "bad.xlsx" })
                File.Copy(Path.Combine(AppPath, "Data", name), Path.Combine(AppPath, "Input", name));
            Input("c.csv", "BatchId,Name,Qty\nC1,Gus,9\n");

            RunProgram();

            Assert.Equal(new[] { "c.csv", "good.xls", "good.xlsx" }, Names("Processed_files"));
            Assert.Equal(new[] { "bad.xlsx" }, Names("Not_merged"));
            Assert.Contains("FileName:bad.xlsx\nLog:Either column ('Name') is not available or it's position is not correct", LogText());
            // ReadAllLines splits the quoted field that holds a line break, so that row appears as
            // the two pieces "X5,\"Line one" and "Line two\",6" in the sorted list.
            string[] lines = MergedLines();
            Assert.Equal("BatchId,Name,Qty", lines[0]);
            // Quotes in a cell are doubled, and a line break stays inside its quoted field.
            Assert.Equal(new[] { "C1,Gus,9", "Line two\",6", "X1,\"Smith, John\",5", "X2,\"Lee, Ann\",7", "X4,\"Ray \"\"Sugar\"\", Jr\",3", "X5,\"Line one" }, lines.Skip(1).OrderBy(l => l));
        }

        [Fact]
        public void UnreadableOrUnmovableAndOtherFilesStayInInputAndNothingIsMerged()
        {
            Input("empty.csv", "");
            Input("locked.csv", "BatchId,Name,Qty\nL1,Lou,1\n");
            Input("notes.txt", "BatchId,Name,Qty\n");
            // A file already standing where locked.csv is moved to keeps it in Input.
            DateTime now = DateTime.Now;
            // Creates a stamped folder holding locked.csv for each second from now to now plus
            // nine. Whichever second the run is stamped with, its move target already exists.
            for (int i = 0; i < 10; i++)
            {
                string stamp = Path.Combine(AppPath, "Processed_files", now.AddSeconds(i).ToString("yyyyMMdd-HHmmss"));
                Directory.CreateDirectory(stamp);
                File.WriteAllText(Path.Combine(stamp, "locked.csv"), "");
            }

            RunProgram();

            // All three files stay directly in Input.
            Assert.Equal(new[] { "empty.csv", "locked.csv", "notes.txt" }, FilesIn("Input"));
            string log = LogText();
            Assert.Contains("FileName:empty.csv\nLog:", log);
            Assert.Contains("FileName:locked.csv\nLog:", log);
            // A .txt file is neither processed nor logged.
            Assert.DoesNotContain("notes.txt", log);
            Assert.Contains("\nLog:File is not available for merging.", log);
            Assert.Empty(FilesIn("Output"));
        }

        [Theory]
        [InlineData("Input", "Input folder is not available.")]
        [InlineData("BatchHeader_Template.csv", "Template file (\"BatchHeader_Template.csv\") is not available.")]
        public void MissingInputOrTemplateIsLoggedAndNothingIsProcessed(string missing, string reason)
        {
            Input("a.csv", "BatchId,Name,Qty\nA1,Anna,1\n");
            string path = Path.Combine(AppPath, missing);
            // The missing item may be a folder or a file, so whichever exists is deleted.
            if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);

            RunProgram();

            Assert.Contains("\nLog:" + reason, LogText());
            // No file reached the merge step, so no "available for merging" entry appears.
            Assert.DoesNotContain("merging", LogText());
            Assert.Empty(FilesIn("Processed_files"));
            Assert.Empty(FilesIn("Output"));
        }
    }

    public class ValidationRuleTests : FolderTests
    {
        /// <summary>
        /// The result maps a single key to its reasons: false for a rejected file, true for an
        /// accepted one.
        /// </summary>
        static Dictionary<bool?, List<string>> Validate(clsLogic logic, string name, string text)
        {
            return logic.ColumnValidation(new FileInfo(Input(name, text)));
        }

        [Fact]
        public void ColumnCountIsCheckedBeforeNamesAndPositions()
        {
            clsLogic logic = new clsLogic();
            logic.LoadTemplate();

            // The names here are also wrong, yet only the count reason is reported. The count
            // check comes first and ends validation.
            var fewer = Assert.Single(Validate(logic, "fewer.csv", "Id,Qty\n"));
            Assert.False(fewer.Key);
            Assert.Equal(new[] { "Some columns are not available in file." }, fewer.Value);
            // The same names in a different order plus one extra give only the extra-columns
            // reason.
            var more = Assert.Single(Validate(logic, "more.csv", "Qty,Name,BatchId,Extra\n"));
            Assert.False(more.Key);
            Assert.Equal(new[] { "Extra columns are available in file." }, more.Value);
            // "name" fails against "Name", so names are compared case-sensitively.
            var renamed = Assert.Single(Validate(logic, "renamed.csv", "BatchId,name,Qty\n"));
            Assert.False(renamed.Key);
            Assert.Equal(new[] { "Either column ('Name') is not available or it's position is not correct" }, renamed.Value);
        }

        [Fact]
        public void OnlyTheFirstAcceptedFileKeepsItsHeader()
        {
            clsLogic logic = new clsLogic();
            logic.LoadTemplate();

            // A rejected file doesn't count as the first file, so first.csv still supplies the
            // header.
            Assert.False(Validate(logic, "rejected.csv", "BatchId,Name\nR1,Rita\n").Single().Key);
            Assert.True(Validate(logic, "first.csv", "BatchId,Name,Qty\nF1,Finn,1\n").Single().Key);
            Assert.True(Validate(logic, "second.csv", "BatchId,Name,Qty\nS1,Sam,2\n").Single().Key);
            logic.GenerateOutput();

            // second.csv's header line is dropped, leaving one header above both rows.
            Assert.Equal(new[] { "BatchId,Name,Qty", "F1,Finn,1", "S1,Sam,2" }, MergedLines());
        }
    }
}
