/*
 * Exercises the importer end to end. Each test gets a fresh temporary folder holding the built
 * program, ms.xml and a generated msclient.xml, and a database whose tables are emptied except for
 * one preferences row pointing at that folder's reports subfolder. A test writes index.xml and
 * placeholder report files next to the program, runs it as a child process, then checks its
 * console output, the file names in the report folder and the tblReport rows, each flattened to
 * one pipe-joined string. Every helper opens and closes its own ODBC connection, and Dispose
 * deletes the folder and empties the tables again.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MS_ImportCustomReport.Tests
{
    /// <summary>
    /// Runs the built MS_ImportCustomReport.exe under Mono from a folder laid out as a user's,
    /// against the MariaDB database that stubs/setup.sh makes. One class, so that no two tests
    /// share the database at once.
    /// </summary>
    public class ImportTests : IDisposable
    {
        const string strConnectionString = "DRIVER=SQL Server;SERVER=localhost;DATABASE=ms_reports;UID=report_importer;PWD=report-importer";
        /// <summary>
        /// Adding 0 to the yes/no columns makes them come back as numbers, so a row string reads 1
        /// or 0 for them; the seeding insert in ImportUpdatesRegisteredReportWithoutLayout strips
        /// the +0 to reuse this list as plain column names.
        /// </summary>
        const string strRowColumns = "sDescription, sReportPath, lngGroupID, lngReportTypeID, ReportName, ysnDisplay+0, lngCategoryID, ysnXMLDataSet+0, ysnRange+0, RangeType, FunctionName, lngDateIdentifier, lngExtended, lngDateRangeField, lngStatusType";
        string binFolderPath;
        string reportFolderPath;

        public ImportTests()
        {
            string baseFolderPath = AppDomain.CurrentDomain.BaseDirectory;
            // A new GUID-named folder per test, so one test's files cannot reach another's.
            binFolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            reportFolderPath = Path.Combine(binFolderPath, "reports");
            Directory.CreateDirectory(reportFolderPath);
            File.Copy(Path.Combine(baseFolderPath, "MS_ImportCustomReport.exe"), Path.Combine(binFolderPath, "MS_ImportCustomReport.exe"));
            File.Copy(Path.Combine(baseFolderPath, "ms.xml"), Path.Combine(binFolderPath, "ms.xml"));
            File.WriteAllText(Path.Combine(binFolderPath, "msclient.xml"), string.Format("<config><database>ms_reports</database><server>localhost</server><path>{0}</path></config>", Path.Combine(binFolderPath, "ms.xml")));

            // Clearing first removes rows left by a run that stopped before Dispose, so each test
            // starts from only the preferences row inserted next.
            ClearTables();
            // This row names the folder the reports are expected to be copied to;
            // MissingPiecesAreReported deletes it to reach the folder-not-defined message.
            Execute("INSERT INTO tblPreferencesDefaultReports (sCRMReportPath_UNC) VALUES (?)", reportFolderPath);
        }

        public void Dispose()
        {
            Directory.Delete(binFolderPath, true);
            ClearTables();
        }

        void ClearTables()
        {
            foreach (string strTable in new[] { "tblPreferencesDefaultReports", "tblReportType", "tblReportCategory", "tblReport" })
            {
                Execute("DELETE FROM " + strTable);
            }
        }

        [Fact]
        public void ImportCopiesListedReportsAndRegistersThem()
        {
            // Type 3 and category 5 match the strings in the Sales.repx entry, and its row is
            // expected to carry 3 and 5; Stock.repx matches neither and its row is expected to
            // carry 1 and 8.
            Execute("INSERT INTO tblReportType (lngReportTypeID, sType) VALUES (?, ?)", 3, "Sales");
            Execute("INSERT INTO tblReportCategory (Category, CategoryName) VALUES (?, ?)", 5, "Finance");
            WriteIndex(IndexEntry("Sales.repx", "Sales", "Finance", "Monthly sales"), IndexEntry("Stock.repx", "Stock", "Warehouse", "Stock levels"));
            // Other.repx is on disk but not in the index, and the assertion below expects it not
            // to be copied, while Sales.xml goes along with Sales.repx.
            WriteFiles("Sales.repx", "Sales.xml", "Stock.repx", "Other.repx");

            string strOutput = Run();

            Assert.Contains("User report Stock.repx was added.", strOutput);
            Assert.Equal(new[] { "Sales.repx", "Sales.xml", "Stock.repx" }, ReportFolderFiles());
            // Read against strRowColumns, the first string is description, path, group 2, type 3,
            // name, ysnDisplay 1, category 5, ysnXMLDataSet 1, ysnRange 0, RangeType 4, fnReport,
            // then 5, 6, 7 and 9 from IndexEntry.
            Assert.Equal(new[] { "Monthly sales|Sales.repx|2|3|Monthly sales|1|5|1|0|4|fnReport|5|6|7|9", "Stock levels|Stock.repx|2|1|Stock levels|1|8|1|0|4|fnReport|5|6|7|9" }, Rows());
        }

        [Fact]
        public void ImportUpdatesRegisteredReportWithoutLayout()
        {
            // Seeds a registered Stock.repx row with old values and a database-assigned lngID; the
            // test then requires the same lngID after the run, so the row must be updated in place
            // rather than replaced.
            Execute("INSERT INTO tblReport (" + strRowColumns.Replace("+0", "") + ") VALUES (?, ?, 0, 0, ?, 0, 0, 0, 1, 0, ?, 0, 0, 0, 0)", "Old", "Stock.repx", "Old", "fnOld");
            string strIDBefore = Scalar("SELECT lngID FROM tblReport");
            WriteIndex(IndexEntry("Stock.repx", "Stock", "Warehouse", "Stock levels"));
            WriteFiles("Stock.repx");

            string strOutput = Run();

            Assert.Contains("The definition for user report Stock.repx was updated.", strOutput);
            Assert.DoesNotContain(".repx File not found", strOutput);
            Assert.Equal(strIDBefore, Scalar("SELECT lngID FROM tblReport"));
            Assert.Equal(new[] { "Stock levels|Stock.repx|2|1|Stock levels|1|8|1|0|4|fnReport|5|6|7|9" }, Rows());
        }

        [Fact]
        public void MissingPiecesAreReported()
        {
            // The three runs depend on their order: first with no index.xml, then with an index
            // listing Stock.repx while only Sales.repx is on disk, which must copy and register
            // nothing, and last without the preferences row.
            WriteFiles("Sales.repx");
            Assert.Contains(string.Format("{0} was not found", Path.Combine(binFolderPath, "index.xml")), Run());

            WriteIndex(IndexEntry("Stock.repx", "Stock", "Warehouse", "Stock levels"));
            Assert.Contains(".repx File not found in current directory", Run());
            Assert.Empty(ReportFolderFiles());
            Assert.Empty(Rows());

            Execute("DELETE FROM tblPreferencesDefaultReports");
            Assert.Contains("The report folder is not defined in", Run());
        }

        [Fact]
        public void UnreadablePasswordFailsTheOpen()
        {
            // The password is plain text rather than an encrypted value; the test expects the
            // login to be refused and nothing written.
            File.WriteAllText(Path.Combine(binFolderPath, "ms.xml"), "<connectionString><user>report_importer</user><password>not a cipher</password></connectionString>");
            WriteIndex(IndexEntry("Stock.repx", "Stock", "Warehouse", "Stock levels"));
            WriteFiles("Stock.repx");

            string strOutput = Run();

            Assert.Contains("Access denied", strOutput);
            Assert.DoesNotContain("Connection to database made.", strOutput);
            Assert.Empty(Rows());
        }

        string IndexEntry(string strFileName, string strReportType, string strCategory, string strDescription)
        {
            // Every entry shares group 2, RangeType 4, fnReport and 5, 6, 7, 9 for the last four
            // fields; ReportName repeats the description.
            return string.Format("<tblReport><strFileName>{0}</strFileName><strReportType>{1}</strReportType><strCategory>{2}</strCategory><sDescription>{3}</sDescription><lngGroupID>2</lngGroupID><ReportName>{3}</ReportName><ysnXMLDataSet>true</ysnXMLDataSet><ysnRange>false</ysnRange><RangeType>4</RangeType><FunctionName>fnReport</FunctionName><lngDateIdentifier>5</lngDateIdentifier><lngExtended>6</lngExtended><lngDateRangeField>7</lngDateRangeField><lngStatusType>9</lngStatusType></tblReport>", strFileName, strReportType, strCategory, strDescription);
        }

        void WriteIndex(params string[] arrEntries)
        {
            File.WriteAllText(Path.Combine(binFolderPath, "index.xml"), "<Index>" + string.Join("", arrEntries) + "</Index>");
        }

        void WriteFiles(params string[] arrFileNames)
        {
            foreach (string fileName in arrFileNames)
            {
                File.WriteAllText(Path.Combine(binFolderPath, fileName), fileName);
            }
        }

        string[] ReportFolderFiles()
        {
            string[] arrFiles = Directory.GetFiles(reportFolderPath);
            for (int i = 0; i < arrFiles.Length; i++)
            {
                arrFiles[i] = Path.GetFileName(arrFiles[i]);
            }
            // Sorted so the comparison does not depend on the order in which the file system lists
            // files.
            Array.Sort(arrFiles);
            return arrFiles;
        }

        string Run()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "MS_ImportCustomReport.exe");
            startInfo.WorkingDirectory = binFolderPath;
            // MONO_IOMAP=all makes Mono match file paths regardless of case and accept
            // backslashes, as the program would on Windows.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                // Closing standard input means any console read in the program gets end of input
                // instead of waiting forever.
                process.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child while the test waits for it.
                string strOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return strOutput;
            }
        }

        List<string> Rows()
        {
            List<string> listRows = new List<string>();
            using (OdbcConnection conn = new OdbcConnection(strConnectionString))
            {
                conn.Open();
                OdbcDataReader dr = new OdbcCommand("SELECT " + strRowColumns + " FROM tblReport ORDER BY sReportPath", conn).ExecuteReader();
                while (dr.Read())
                {
                    object[] arrValues = new object[dr.FieldCount];
                    dr.GetValues(arrValues);
                    listRows.Add(string.Join("|", arrValues));
                }
            }
            return listRows;
        }

        string Scalar(string sql)
        {
            using (OdbcConnection conn = new OdbcConnection(strConnectionString))
            {
                conn.Open();
                // ExecuteScalar gives null when the query returns no row, which would throw here;
                // callers query a table expected to hold one row.
                return new OdbcCommand(sql, conn).ExecuteScalar().ToString();
            }
        }

        void Execute(string sql, params object[] arrValues)
        {
            using (OdbcConnection conn = new OdbcConnection(strConnectionString))
            {
                conn.Open();
                OdbcCommand cmd = new OdbcCommand(sql, conn);
                foreach (object value in arrValues)
                {
                    // ODBC binds "?" markers by position, so the values must be passed in the
                    // order of the markers.
                    cmd.Parameters.AddWithValue("?", value);
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
