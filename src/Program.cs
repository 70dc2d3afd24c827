/*
 * Copies report files that sit beside the executable into a report folder and registers each in a
 * SQL Server tblReport table over OLE DB. The connection string comes from msclient.xml and
 * ms.xml, the destination folder from tblPreferencesDefaultReports, and the list of files to
 * import, with their settings, from index.xml loaded into the Index dataset. Type and category
 * names from the index are turned into IDs through lists loaded once per run. For each listed
 * file, CheckReferenceToRepx stores the matching row ID in a static property that
 * UpdateTblReportEntry then reads, so the check must come before each update. Errors are printed
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Data.OleDb;
using System.Xml;
using Melmeza.MiracleService.Encrypt;

namespace MS_ImportCustomReport
{
    class Program
    {
        static string mdaPath = string.Empty;
        /// <summary>
        /// Filled only by getUserConnectionString and stays empty when that method throws. Main
        /// still goes on: conn.Open then throws, its message is printed, and the first query fails
        /// into the outer catch.
        /// </summary>
        static string connectionString = string.Empty;
        /// <summary>
        /// Row ID of the tblReport entry found by the last CheckReferenceToRepx call that returned
        /// true; UpdateTblReportEntry puts it straight into its WHERE clause. It is not reset when
        /// no row is found, so it is only meaningful right after a check that returned true.
        /// </summary>
        public static int tblReportIDUpdate { get; set; }
        /// <summary>
        /// The report folder, index and lookup stages are nested, each running only when the one
        /// before it succeeded. The finally block closes the connection and waits on Console.Read,
        /// so the output stays visible until the user presses Enter.
        /// </summary>
        static void Main(string[] args)
        {
            Console.Clear();
            ConsoleColor originalForegroundColor = Console.ForegroundColor;
            Console.WriteLine();

            Console.Title = "User Report Importer for Miracle Service";
            Console.WriteLine("Building connection string...");

            //We'll get the connection string straight away
            try
            {
                // Exceptions here, such as a missing msclient.xml or a config element without the
                // expected child nodes, are only printed, which leaves connectionString empty.
                getUserConnectionString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Only a message: execution continues with the empty string.
            if (string.IsNullOrEmpty(connectionString))
            {
                Console.WriteLine("Registry information for Miracle Service database not found.");
            }

            //Open Connection
            OleDbConnection conn = new OleDbConnection();
            conn.ConnectionString = connectionString;
            OleDbCommand cmdGetReportFolder;


            //open the connection
            try
            {
                // If Open fails, the error is printed and the code carries on; the first
                // ExecuteReader below then throws on the closed connection and lands in the outer
                // catch.
                conn.Open();

                Console.Write(Environment.NewLine);
                Console.WriteLine("Connection to database made.");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }


            //Get the report folder
            cmdGetReportFolder = new OleDbCommand("SELECT * FROM tblPreferencesDefaultReports", conn);

            try
            {
                // Only the first row is read, and its sCRMReportPath_UNC value is the destination
                // folder for every copied file.
                OleDbDataReader dr = cmdGetReportFolder.ExecuteReader();

                if (dr.HasRows)
                {
                    if (dr.Read())
                    {
                        string reportFolderPath = dr["sCRMReportPath_UNC"].ToString();
                        // The reader is closed before any further command runs, because the same
                        // connection is reused for every later query and an OLE DB connection to
                        // SQL Server normally allows one open reader at a time.
                        dr.Close();
                        Console.Write(Environment.NewLine);
                        Console.WriteLine(string.Format("Report Folder Path found at: {0}", reportFolderPath));

                        //get the directory where the program is located
                        string localBinFolderPath = Path.GetDirectoryName(new Uri(Assembly.GetAssembly(typeof(Program)).CodeBase).LocalPath);

                        string indexFilePath = Path.Combine(localBinFolderPath, "index.xml");

                        // Without index.xml nothing is copied or registered; only a not-found
                        // message is printed.
                        if (File.Exists(indexFilePath))
                        {
                            try
                            {
                                Index dsIndex = new Index();
                                // The typed Index dataset provides tblReport.FindBystrFileName,
                                // the lookup by file name that decides which files are imported
                                // and supplies each row's column values.
                                dsIndex.ReadXml(indexFilePath);

                                Console.Write(Environment.NewLine);
                                Console.WriteLine("Index file read.");

                                //Load the report type as a list obj
                                OleDbCommand cmdGetReportType = new OleDbCommand("SELECT * FROM tblReportType", conn);
                                // Declared outside the try so that a failed query still leaves an
                                // empty list; every report then falls back to type ID 1 in the
                                // create and update methods.
                                List<ReportType> listReportType = new List<ReportType>();
                                try
                                {
                                    OleDbDataReader drReportType = cmdGetReportType.ExecuteReader();

                                    if (drReportType.HasRows)
                                    {
                                        while(drReportType.Read())
                                        {
                                            // The direct cast unboxes the field, so it throws
                                            // unless lngReportTypeID comes back as a 32-bit
                                            // integer. The catch below then keeps whatever rows
                                            // were added before the failure.
                                            listReportType.Add(new ReportType()
                                            {
                                                lngTypeID = (int)drReportType["lngReportTypeID"],
                                                strType = drReportType["sType"].ToString()
                                            });
                                        }

                                        Console.Write(Environment.NewLine);
                                        Console.WriteLine("Report Types loaded.");
                                    }
                                    drReportType.Close();
                                }
                                catch (Exception ex)
                                {
                                    Console.Write(Environment.NewLine);
                                    Console.WriteLine(string.Format("Error: {0}", ex.Message));
                                }

                                //load report category
                                OleDbCommand cmdGetReportCategory = new OleDbCommand("SELECT * FROM tblReportCategory", conn);
                                // Categories reuse ReportType as a plain ID-and-name pair:
                                // Category becomes lngTypeID and CategoryName becomes strType.
                                List<ReportType> listReportCategory = new List<ReportType>();
                                try
                                {
                                    OleDbDataReader drReportCategory = cmdGetReportCategory.ExecuteReader();

                                    if (drReportCategory.HasRows)
                                    {
                                        while (drReportCategory.Read())
                                        {
                                            // Unlike the type query, the ID is parsed from the
                                            // field's string form, so any numeric column type
                                            // whose text is a whole number is accepted. A null
                                            // field gives an empty string and int.Parse throws.
                                            listReportCategory.Add(new ReportType()
                                            {
                                                lngTypeID = int.Parse(drReportCategory["Category"].ToString()),
                                                strType = drReportCategory["CategoryName"].ToString()
                                            });
                                        }

                                        Console.Write(Environment.NewLine);
                                        Console.WriteLine("Report Categories loaded.");
                                    }
                                    drReportCategory.Close();
                                }
                                catch (Exception ex)
                                {
                                    Console.Write(Environment.NewLine);
                                    Console.WriteLine(string.Format("Error: {0}", ex.Message));
                                }

                                int repxCount = 0;
                                // Only the executable's own folder is scanned, without subfolders.
                                // A file is imported only when FindBystrFileName finds its name,
                                // extension included, among the index rows.
                                foreach (string file in Directory.GetFiles(localBinFolderPath))
                                {
                                    //define variables for the table object
                                    string fileName = Path.GetFileName(file);
                                    if (dsIndex.tblReport.FindBystrFileName(fileName) != null )
                                    {
                                        //copy the repx file
                                        string destFileName = Path.Combine(reportFolderPath, fileName);

                                        Console.Write(Environment.NewLine);
                                        Console.WriteLine(string.Format("Destination file path: {0}", destFileName));
                                        Console.WriteLine(string.Format("Source file path: {0}", file));
                                        // Overwrite is true, so running the importer again
                                        // replaces files already in the report folder.
                                        File.Copy(file, destFileName, true);
                                        repxCount++;
                                        //copy the layout file also
                                        string layoutFileName = string.Format("{0}.xml", Path.GetFileNameWithoutExtension(file));
                                        string fullLayoutFileName = Path.Combine(Path.GetDirectoryName(file), layoutFileName);

                                        //copy the repx layout to the destination
                                        if (File.Exists(fullLayoutFileName))
                                        {

                                            // A failed layout copy is printed but does not stop
                                            // registration of the report, and a missing layout is
                                            // skipped without a message.
                                            string destLayoutFileName = Path.Combine(reportFolderPath, layoutFileName);
                                            try
                                            {
                                                File.Copy(fullLayoutFileName, destLayoutFileName, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.Write(Environment.NewLine);
                                                Console.WriteLine(string.Format("Error: {0}", ex.Message));
                                            }
                                        }

                                        Console.Write(Environment.NewLine);
                                        Console.WriteLine(string.Format("File {0} copied successfully to the Report folder.", fileName));

                                        //update the database
                                        var ysnTableEntryExist = false;
                                        //load the file definition in the database
                                        ysnTableEntryExist = CheckReferenceToRepx(conn, dsIndex, listReportType, listReportCategory, fileName);

                                        //create the new entry
                                        if(!ysnTableEntryExist)
                                        {
                                            // An entry counts as existing when a tblReport row
                                            // already has this file name in sReportPath. If the
                                            // check itself failed it returns false, so an insert
                                            // is tried. The update branch relies on the
                                            // tblReportIDUpdate value set by that same check.
                                            CreateTblReportEntry(conn, dsIndex, listReportType, listReportCategory, fileName);
                                        }
                                        else
                                        {
                                            //if exist update the table entry
                                            UpdateTblReportEntry(conn, dsIndex, listReportType, listReportCategory, fileName);
                                        }
                                    }

                                }

                                // repxCount counts imported files of any extension, so this
                                // message appears whenever no file in the folder matched the
                                // index.
                                if (repxCount == 0)
                                {
                                    Console.Write(Environment.NewLine);
                                    Console.WriteLine(".repx File not found in current directory");
                                    Console.Write(Environment.NewLine);
                                    Console.WriteLine("Press Enter to EXIT");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any error not handled inside the loop, such as a failed report
                                // copy, ends the remaining imports; files already processed stay
                                // copied and registered.
                                Console.Write(Environment.NewLine);
                                Console.WriteLine(string.Format("Error: {0}", ex.Message));
                            }
                        }
                        else
                        {
                            Console.Write(Environment.NewLine);
                            Console.WriteLine(string.Format("{0} was not found", indexFilePath));
                        }
                    }
                }
                else
                {
                    // Reached only when tblPreferencesDefaultReports has no rows, because the
                    // destination folder cannot be known without it.
                    Console.Write(Environment.NewLine);
                    Console.WriteLine("The report folder is not defined in Miracle Service.");
                }
            }
            catch (Exception ex)
            {
                Console.Write(Environment.NewLine);
                Console.WriteLine(string.Format("Error: {0}", ex.Message));
            }
            finally
            {
                // The connection is closed on every path through the main try, including when Open
                // never succeeded.
                conn.Close();
                //Exit
                Console.Read();
            }
        }

        /// <summary>
        /// Sets the console foreground color and writes one line. The color is not restored, so
        /// later output keeps it.
        /// </summary>
        public static void WriteLineColor(ConsoleColor color, string Text)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(Text);
        }

        /// <summary>
        /// Looks up tblReport by sReportPath equal to the file name, passed as a positional OLE DB
        /// parameter. On a match it reads the first row's lngID into tblReportIDUpdate and returns
        /// true; with no match or on any exception it returns false. The index and list parameters
        /// are not read here.
        /// </summary>
        private static bool CheckReferenceToRepx(OleDbConnection conn, Index index, List<ReportType> listReportType, List<ReportType> listReportCategory, string fileName)
        {
            var ysnTableEntryExist = false;
            string sqlCheckTableEntry = "SELECT * FROM tblReport " +
                     " WHERE (sReportPath = ?) ";
            OleDbCommand cmdCheckTableEntry = new OleDbCommand(sqlCheckTableEntry, conn);
            cmdCheckTableEntry.Parameters.AddWithValue("?", fileName);
            try
            {
                OleDbDataReader dr = cmdCheckTableEntry.ExecuteReader();

                if (dr.HasRows)
                {
                    dr.Read();
                    // lngID is parsed from its string form. If several rows share the path, only
                    // the first one read is targeted by the later update.
                    tblReportIDUpdate = int.Parse(dr["lngID"].ToString());
                    ysnTableEntryExist = true;
                }
                dr.Close();

                return ysnTableEntryExist;
            }
            catch (Exception ex)
            {
                Console.Write(Environment.NewLine);
                Console.WriteLine(string.Format("Error: {0}", ex.Message));
                return ysnTableEntryExist;
            }
        }

        /// <summary>
        /// Inserts a tblReport row built from the index row for fileName, with type and category
        /// names replaced by database IDs and ysnDisplay set to true. Main calls it only for names
        /// FindBystrFileName has found, so the index row is present. Failures are printed, not
        /// thrown.
        /// </summary>
        private static void CreateTblReportEntry(OleDbConnection conn, Index index, List<ReportType> listReportType, List<ReportType> listReportCategory, string fileName)
        {
            //load the saved report definition from the index file
            Index.tblReportRow dr = index.tblReport.FindBystrFileName(fileName);

            //retrive the type ID from tblReportType with match between listReportType and recorded type from index file
            var indexReportType = dr.strReportType;

            //find the report type listing
            int reportType_lngID = 1; //default to standard report
            // Matching uses == on the names, so it is ordinal and case-sensitive, and with
            // duplicate names the first list entry wins. Example: an index type absent from
            // tblReportType leaves the ID at 1.
            if (listReportType.Find(r => r.strType == indexReportType) != null)
            {
                reportType_lngID = listReportType.Find(r => r.strType == indexReportType).lngTypeID;
            }

            //retrieve the id for the report category
            var indexReportCategory = dr.strCategory;
            // Held as decimal, and the int category ID converts to it implicitly. An unmatched
            // category name keeps the value 8.
            decimal lngCategoryID = new decimal(8);   //default to custom report
            if (listReportCategory.Find(r => r.strType == indexReportCategory) != null)
            {
                //get the lngID
                lngCategoryID = listReportCategory.Find(r => r.strType == indexReportCategory).lngTypeID;
            }

            //SQL Insert command
            string sqlInsertCommand = "INSERT INTO tblReport (sDescription, sReportPath, lngGroupID, lngReportTypeID, ReportName, ysnDisplay, lngCategoryID, ysnXMLDataSet, ysnRange, RangeType, FunctionName, lngDateIdentifier, lngExtended, lngDateRangeField, lngStatusType) " +
              " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?) ";
            // OLE DB ignores parameter names and binds by position. The AddWithValue calls must
            // therefore stay in the same order as the columns in the INSERT list, fifteen values
            // for fifteen placeholders.
            OleDbCommand cmdInsertData = new OleDbCommand(sqlInsertCommand, conn);
            cmdInsertData.Parameters.AddWithValue("?", dr.sDescription);
            cmdInsertData.Parameters.AddWithValue("?", fileName);
            cmdInsertData.Parameters.AddWithValue("?", dr.lngGroupID);
            cmdInsertData.Parameters.AddWithValue("?", reportType_lngID);
            cmdInsertData.Parameters.AddWithValue("?", dr.ReportName);
            // ysnDisplay is always written as true, whatever the index holds.
            cmdInsertData.Parameters.AddWithValue("?", true);
            cmdInsertData.Parameters.AddWithValue("?", lngCategoryID);
            cmdInsertData.Parameters.AddWithValue("?", dr.ysnXMLDataSet);
            cmdInsertData.Parameters.AddWithValue("?", dr.ysnRange);
            cmdInsertData.Parameters.AddWithValue("?", dr.RangeType);
            cmdInsertData.Parameters.AddWithValue("?", dr.FunctionName);
            cmdInsertData.Parameters.AddWithValue("?", dr.lngDateIdentifier);
            cmdInsertData.Parameters.AddWithValue("?", dr.lngExtended);
            cmdInsertData.Parameters.AddWithValue("?", dr.lngDateRangeField);
            cmdInsertData.Parameters.AddWithValue("?", dr.lngStatusType);

            // The success message and exit prompt are printed once per imported file, but only the
            // final Console.Read in Main waits for input.
            try
            {
                cmdInsertData.ExecuteNonQuery();
                Console.Write(Environment.NewLine);
                Console.WriteLine(string.Format("User report {0} was added.", fileName));
                Console.Write(Environment.NewLine);
                Console.WriteLine("Press Enter to Exit");
            }
            catch (Exception ex)
            {
                Console.Write(Environment.NewLine);
                Console.WriteLine(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Rewrites every imported column of the tblReport row whose lngID is tblReportIDUpdate,
        /// using the same mapping and defaults as CreateTblReportEntry. sReportPath is set to the
        /// same file name the row was found by.
        /// </summary>
        private static void UpdateTblReportEntry(OleDbConnection conn, Index index, List<ReportType> listReportType, List<ReportType> listReportCategory, string fileName)
        {
            //load the saved report definition from the index file
            Index.tblReportRow dr = index.tblReport.FindBystrFileName(fileName);

            //retrive the type ID from tblReportType with match between listReportType and recorded type from index file
            var indexReportType = dr.strReportType;

            //find the report type listing
            int reportType_lngID = 1; //default to standard report
            if (listReportType.Find(r => r.strType == indexReportType) != null)
            {
                reportType_lngID = listReportType.Find(r => r.strType == indexReportType).lngTypeID;
            }

            //retrieve the id for the report category
            var indexReportCategory = dr.strCategory;
            decimal lngCategoryID = new decimal(8);   //default to custom report
            if (listReportCategory.Find(r => r.strType == indexReportCategory) != null)
            {
                //get the lngID
                lngCategoryID = listReportCategory.Find(r => r.strType == indexReportCategory).lngTypeID;
            }

            //SQL Update command
            string sqlUpdateCommand = "UPDATE  tblReport " +
                " SET sDescription = ?, sReportPath = ?, lngGroupID = ?, lngReportTypeID = ?, ReportName = ?, ysnDisplay = ?, lngCategoryID = ?, ysnXMLDataSet = ?, ysnRange = ?, RangeType = ?, FunctionName = ?, lngDateIdentifier = ?, lngExtended = ?, lngDateRangeField = ?, lngStatusType = ? " + 
                string.Format(" WHERE lngID = {0}", tblReportIDUpdate);
            // The WHERE value is formatted into the SQL text rather than bound, so the fifteen
            // positional parameters below line up only with the SET list, in this order.
            OleDbCommand cmdUpdateData = new OleDbCommand(sqlUpdateCommand, conn);
            cmdUpdateData.Parameters.AddWithValue("?", dr.sDescription);
            cmdUpdateData.Parameters.AddWithValue("?", fileName);
            cmdUpdateData.Parameters.AddWithValue("?", dr.lngGroupID);
            cmdUpdateData.Parameters.AddWithValue("?", reportType_lngID);
            cmdUpdateData.Parameters.AddWithValue("?", dr.ReportName);
            cmdUpdateData.Parameters.AddWithValue("?", true);
            cmdUpdateData.Parameters.AddWithValue("?", lngCategoryID);
            cmdUpdateData.Parameters.AddWithValue("?", dr.ysnXMLDataSet);
            cmdUpdateData.Parameters.AddWithValue("?", dr.ysnRange);
            cmdUpdateData.Parameters.AddWithValue("?", dr.RangeType);
            cmdUpdateData.Parameters.AddWithValue("?", dr.FunctionName);
            cmdUpdateData.Parameters.AddWithValue("?", dr.lngDateIdentifier);
            cmdUpdateData.Parameters.AddWithValue("?", dr.lngExtended);
            cmdUpdateData.Parameters.AddWithValue("?", dr.lngDateRangeField);
            cmdUpdateData.Parameters.AddWithValue("?", dr.lngStatusType);

            try
            {
                cmdUpdateData.ExecuteNonQuery();
                Console.Write(Environment.NewLine);
                Console.WriteLine(string.Format("The definition for user report {0} was updated.", fileName));
                Console.Write(Environment.NewLine);
                Console.WriteLine("Press Enter to Exit");
            }
            catch (Exception ex)
            {
                Console.Write(Environment.NewLine);
                Console.WriteLine(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds connectionString from two XML files. msclient.xml is read from hardCodepath when
        /// that folder exists, otherwise from the executable's folder. Its first config element
        /// gives the database, server and login-file path as its first three child nodes, by
        /// position, so their order in the file matters. XML load or lookup errors are thrown to
        /// the caller.
        /// </summary>
        public static void getUserConnectionString() {

            string sqlServerName = "";
            string loginPath = "";
            string sqlDatabase = "";
            string login = "";

            string hardCodepath = "C:\\Users\\PhotonUser\\My Files\\Home Folder";
            string curDirPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

            if (isRunningAWS(hardCodepath)) {
                curDirPath = hardCodepath;
            }
            XmlDocument XMLDoc = new XmlDocument();
            XMLDoc.Load(curDirPath + "\\msclient.xml");
            XmlNodeList nodeList = XMLDoc.GetElementsByTagName("config");

            sqlDatabase = nodeList[0].ChildNodes.Item(0).InnerText.Trim();
            sqlServerName = nodeList[0].ChildNodes.Item(1).InnerText.Trim();
            loginPath = nodeList[0].ChildNodes.Item(2).InnerText.Trim();

            // Only the directory part of loginPath is used, and the file name is always ms.xml:
            // for a loginPath of D:\App\login.dat the file read is D:\App\ms.xml.
            login = getLoginCredentials(Path.GetDirectoryName(loginPath) + "\\ms.xml");
            login = getLoginCredentials(Path.GetDirectoryName(loginPath) + "\\ms.xml");

            // The credential part from getLoginCredentials is appended as the last segment. When
            // that file cannot be read, it is UID=;PWD= with empty values.
            connectionString = string.Format("Provider=SQLOLEDB;DRIVER=SQL Server;SERVER={0};Persist Security Info=True;DATABASE={1};{2}", sqlServerName, sqlDatabase, login);

        }

        /// <summary>
        /// Reads the first connectionString element of the given file and takes the user name and
        /// stored password from its first two child nodes, by position. The password is passed
        /// through MS_Encrypt.Decrypt before it is placed in the UID and PWD pair. Any failure
        /// returns empty UID and PWD instead of throwing.
        /// </summary>
        public static string getLoginCredentials(string xmlpath) {

            try
            {

                XmlDocument XMLDoc = new XmlDocument();
                XMLDoc.Load(xmlpath);
                XmlNodeList nodeList = XMLDoc.GetElementsByTagName("connectionString");

                string username = nodeList[0].ChildNodes.Item(0).InnerText.Trim();
                string pwd = nodeList[0].ChildNodes.Item(1).InnerText.Trim();

                return "UID=" + username + ";PWD=" + MS_Encrypt.Decrypt(pwd, true);
            }
            catch (Exception)
            {
                return "UID=;PWD=";
            }
        }

        /// <summary>
        /// Returns whether the given directory exists; any exception from the check is reported as
        /// false.
        /// </summary>
        public static bool isRunningAWS(string sClientAWSPath) {
            try
            {
                if (Directory.Exists(sClientAWSPath)) {
                    return true;
                }
                return false;

            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
