-- Stand-in for the product's database: the four tables that MS_ImportCustomReport reads and writes.
CREATE TABLE IF NOT EXISTS tblPreferencesDefaultReports (
    sCRMReportPath_UNC VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS tblReportType (
    lngReportTypeID INT PRIMARY KEY,
    sType VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS tblReportCategory (
    Category INT PRIMARY KEY,
    CategoryName VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS tblReport (
    lngID INT AUTO_INCREMENT PRIMARY KEY,
    sDescription VARCHAR(255),
    sReportPath VARCHAR(255),
    lngGroupID INT,
    lngReportTypeID INT,
    ReportName VARCHAR(255),
    ysnDisplay BIT,
    lngCategoryID INT,
    ysnXMLDataSet BIT,
    ysnRange BIT,
    RangeType INT,
    FunctionName VARCHAR(255),
    lngDateIdentifier INT,
    lngExtended INT,
    lngDateRangeField INT,
    lngStatusType INT
);
