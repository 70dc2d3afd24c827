/*
 * Defines a typed DataSet holding a single table, tblReport, whose rows expose each column as a
 * read-only typed property. The constructor builds the schema in code and registers the table,
 * with strFileName as primary key, so FindBystrFileName can look a row up through Rows.Find. The
 * GetRowType and NewRowFromBuilder overrides make every row the table creates a tblReportRow,
 * which is what makes the casts to that type valid. The row getters unbox the stored value
 * directly, so reading a field that holds DBNull throws InvalidCastException instead of giving
 * null or zero.
 */
using System;
using System.Data;

namespace MS_ImportCustomReport
{
    /// <summary>
    /// The report package's index (index.xml): one tblReport row for each exported report,
    /// keyed by its file name.
    /// </summary>
    public class Index : DataSet
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the tblReport property always
        /// returns the same table that sits in Tables.
        /// </summary>
        private tblReportDataTable tabletblReport;

        public Index()
        {
            // This name and the TableName set below match the <Index> root and the <tblReport>
            // elements that the tests write into index.xml.
            DataSetName = "Index";
            tabletblReport = new tblReportDataTable();
            Tables.Add(tabletblReport);
        }

        public tblReportDataTable tblReport
        {
            get
            {
                return tabletblReport;
            }
        }

        public class tblReportDataTable : DataTable
        {
            public tblReportDataTable()
            {
                TableName = "tblReport";
                // Kept in a variable only so the constructor can name it as the primary key at its
                // end.
                DataColumn columnstrFileName = Columns.Add("strFileName", typeof(string));
                Columns.Add("strReportType", typeof(string));
                Columns.Add("strCategory", typeof(string));
                Columns.Add("sDescription", typeof(string));
                Columns.Add("lngGroupID", typeof(int));
                Columns.Add("ReportName", typeof(string));
                Columns.Add("ysnXMLDataSet", typeof(bool));
                Columns.Add("ysnRange", typeof(bool));
                Columns.Add("RangeType", typeof(int));
                Columns.Add("FunctionName", typeof(string));
                Columns.Add("lngDateIdentifier", typeof(int));
                Columns.Add("lngExtended", typeof(int));
                Columns.Add("lngDateRangeField", typeof(int));
                Columns.Add("lngStatusType", typeof(int));
                // The key makes strFileName unique and non-null, so a second row with the same
                // file name is rejected with a ConstraintException.
                PrimaryKey = new DataColumn[] { columnstrFileName };
            }

            public tblReportRow FindBystrFileName(string strFileName)
            {
                // Rows.Find searches the primary key and gives null when no row has that name,
                // e.g. "Other.repx" when only Sales.repx and Stock.repx were loaded; the cast
                // passes that null through.
                return (tblReportRow)Rows.Find(strFileName);
            }

            protected override Type GetRowType()
            {
                return typeof(tblReportRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new tblReportRow(builder);
            }
        }

        public class tblReportRow : DataRow
        {
            /// <summary>
            /// Internal, so rows come only from the table's NewRowFromBuilder.
            /// </summary>
            internal tblReportRow(DataRowBuilder rb) : base(rb)
            {
            }

            public string strReportType
            {
                get
                {
                    return (string)this["strReportType"];
                }
            }

            public string strCategory
            {
                get
                {
                    return (string)this["strCategory"];
                }
            }

            public string sDescription
            {
                get
                {
                    return (string)this["sDescription"];
                }
            }

            public int lngGroupID
            {
                get
                {
                    return (int)this["lngGroupID"];
                }
            }

            public string ReportName
            {
                get
                {
                    return (string)this["ReportName"];
                }
            }

            public bool ysnXMLDataSet
            {
                get
                {
                    return (bool)this["ysnXMLDataSet"];
                }
            }

            public bool ysnRange
            {
                get
                {
                    return (bool)this["ysnRange"];
                }
            }

            public int RangeType
            {
                get
                {
                    return (int)this["RangeType"];
                }
            }

            public string FunctionName
            {
                get
                {
                    return (string)this["FunctionName"];
                }
            }

            public int lngDateIdentifier
            {
                get
                {
                    return (int)this["lngDateIdentifier"];
                }
            }

            public int lngExtended
            {
                get
                {
                    return (int)this["lngExtended"];
                }
            }

            public int lngDateRangeField
            {
                get
                {
                    return (int)this["lngDateRangeField"];
                }
            }

            public int lngStatusType
            {
                get
                {
                    return (int)this["lngStatusType"];
                }
            }
        }
    }
}
