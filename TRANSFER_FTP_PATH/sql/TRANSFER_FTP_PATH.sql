-- Schema of the batch program's queues and records.

-- Report batches (flag R) waiting to be fetched.
CREATE TABLE BASRA_REPORTNAME_FTP
(
    REPORT_BatchID   INT,
    FLEETNAME        VARCHAR(40),
    REPORT_MONTH_INT INT,
    REPORT_FILENAME  VARCHAR(200),
    OUINSTANCE       INT,
    REPORT_YEAR      INT
)
GO

CREATE VIEW BASRA_REPORTNAME_FTP_VW
AS
SELECT REPORT_BatchID, FLEETNAME, REPORT_MONTH_INT, REPORT_FILENAME, OUINSTANCE, REPORT_YEAR
FROM BASRA_REPORTNAME_FTP
GO

-- Consolidated report books (flag C) waiting to be fetched.
CREATE TABLE BASARA_RPTCONSOLIDATE_TOOL
(
    rbd_ouinstance        INT,
    Report_Language       INT,
    rbkgen_period         VARCHAR(10),
    rbkgen_year           INT,
    rbkgen_report_book    VARCHAR(200),
    rbkgen_batchID        INT,
    rbkgen_repbook_verno  INT
)
GO

CREATE VIEW basara_RptConsolidate_Tool_VW
AS
SELECT rbd_ouinstance, Report_Language, rbkgen_period, rbkgen_year, rbkgen_report_book, rbkgen_batchID, rbkgen_repbook_verno
FROM BASARA_RPTCONSOLIDATE_TOOL
GO

-- One row for each report handled; REPORT_STATUS is G when it came with no error, else E.
CREATE TABLE BASRA_REPORTS_FTP_LOG
(
    OUINSTANCE         INT,
    CTXT_USER          VARCHAR(30),
    LANGUAGE_ID        INT,
    SERVICE_NAME       VARCHAR(40),
    RELFLEETNO         VARCHAR(40),
    REPORTFOR_MONTH    VARCHAR(10),
    REPORTFOR_YEAR     VARCHAR(10),
    FILENAME           VARCHAR(200),
    REPORT_NAME        VARCHAR(200),
    RPTOUTPUTFILENAME  VARCHAR(200),
    ERRORMSG           VARCHAR(4000),
    REPORT_STATUS      VARCHAR(2)
)
GO

CREATE PROCEDURE Basra_reports_ftpupdate_sp
    @ctxt_ouinstance_in INT,
    @ctxt_user_in       VARCHAR(30),
    @ctxt_language_in   INT,
    @ctxt_service_in    VARCHAR(40),
    @relfleetno         VARCHAR(40),
    @reportfor_month    VARCHAR(10),
    @reportfor_year     VARCHAR(10),
    @filename           VARCHAR(200),
    @report_name        VARCHAR(200),
    @RptOutputFileName  VARCHAR(200),
    @errormsg           VARCHAR(4000)
AS
INSERT INTO BASRA_REPORTS_FTP_LOG (OUINSTANCE, CTXT_USER, LANGUAGE_ID, SERVICE_NAME, RELFLEETNO, REPORTFOR_MONTH, REPORTFOR_YEAR,
    FILENAME, REPORT_NAME, RPTOUTPUTFILENAME, ERRORMSG, REPORT_STATUS)
VALUES (@ctxt_ouinstance_in, @ctxt_user_in, @ctxt_language_in, @ctxt_service_in, @relfleetno, @reportfor_month, @reportfor_year,
    @filename, @report_name, @RptOutputFileName, @errormsg, CASE WHEN @errormsg = '' THEN 'G' ELSE 'E' END)
GO

-- One row for each consolidated report book handled.
CREATE TABLE BASARA_RPTCONSOLIDATE_STATUS
(
    OUINSTANCE            INT,
    SERVICE_NAME          VARCHAR(40),
    LANGUAGE_ID           INT,
    FLEET                 VARCHAR(40),
    REPORT_MONTH          VARCHAR(10),
    REPORT_YEAR           INT,
    BATCHID               INT,
    VERSIONNO             INT,
    REPORTNAME            VARCHAR(200),
    REPORTSTATUS          VARCHAR(5),
    REPORTOUTPUTFILENAME  VARCHAR(200),
    REPORTFILENAME        VARCHAR(200),
    REPORTGROUPID         VARCHAR(40)
)
GO

CREATE PROCEDURE BASARA_Status_Update_Tool_SP
    @ctxt_ouinstance      INT,
    @ctxt_service         VARCHAR(40),
    @ctxt_language        INT,
    @Fleet                VARCHAR(40),
    @Month                VARCHAR(10),
    @year                 INT,
    @BatchID              INT,
    @Versionno            INT,
    @ReportName           VARCHAR(200),
    @ReportStatus         VARCHAR(5),
    @ReportOutputFileName VARCHAR(200),
    @ReportFileName       VARCHAR(200),
    @ReportGroupID        VARCHAR(40)
AS
INSERT INTO BASARA_RPTCONSOLIDATE_STATUS (OUINSTANCE, SERVICE_NAME, LANGUAGE_ID, FLEET, REPORT_MONTH, REPORT_YEAR, BATCHID, VERSIONNO,
    REPORTNAME, REPORTSTATUS, REPORTOUTPUTFILENAME, REPORTFILENAME, REPORTGROUPID)
VALUES (@ctxt_ouinstance, @ctxt_service, @ctxt_language, @Fleet, @Month, @year, @BatchID, @Versionno,
    @ReportName, @ReportStatus, @ReportOutputFileName, @ReportFileName, @ReportGroupID)
GO
