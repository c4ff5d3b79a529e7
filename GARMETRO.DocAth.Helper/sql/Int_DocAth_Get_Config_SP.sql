-- Upload configuration of each DocAttach component: where its files go and the account that
-- copies them. SERVERNAME and DEF_DEST_PAT make the share \\SERVERNAME\DEF_DEST_PAT, SUBFOLDER a
-- folder below it; UPLOAD_USERNAME is DOMAIN\user; ACTIONIFFILEEXIST is ov, ap, re or US (the
-- caller's choice stands).
CREATE TABLE INT_DOCATH_CONFIG
(
    COMPONENT_NAME     VARCHAR(40),
    ACTIONIFFILEEXIST  VARCHAR(5),
    DEF_DEST_PAT       VARCHAR(200),
    SERVERNAME         VARCHAR(100),
    SUBFOLDER          VARCHAR(100),
    UPLOAD_PWD         VARCHAR(100),
    UPLOAD_USERNAME    VARCHAR(100)
)
GO

CREATE PROCEDURE Int_DocAth_Get_Config_SP
    @ctxt_ouinstance       VARCHAR(20),
    @ctxt_user             VARCHAR(30),
    @ctxt_language         INT,
    @ctxt_service          VARCHAR(40),
    @ctxt_component        VARCHAR(40),
    @ctxt_docath_component VARCHAR(40),
    @servertype            VARCHAR(10),
    @dummyparam1_in        VARCHAR(100),
    @dummyparam2_in        VARCHAR(100),
    @dummyparam3_in        VARCHAR(100),
    @dummyparam4_in        VARCHAR(100),
    @dummyparam5_in        VARCHAR(100),
    @M_ErrorID             INT OUTPUT
AS
SELECT ACTIONIFFILEEXIST, DEF_DEST_PAT, SERVERNAME, SUBFOLDER, UPLOAD_PWD, UPLOAD_USERNAME
FROM INT_DOCATH_CONFIG
WHERE UPPER(COMPONENT_NAME) = UPPER(@ctxt_docath_component)
GO
