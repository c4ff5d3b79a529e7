-- Sample data for the start command: one queued report batch (101: a finished, a failed and a
-- pending report in reports/R/101), one consolidated batch (201, in reports/C/201), and the
-- upload config of component BASRA: the share \\tmp\basra_share\reports, copied as nobody.
INSERT INTO BASRA_REPORTNAME_FTP VALUES (101, 'FLEET1', 3, 'FLEET1_Mar_2021.pdf', 2, 2021);
INSERT INTO BASARA_RPTCONSOLIDATE_TOOL VALUES (2, 1, 'Jun', 2021, 'Fleet book', 201, 1);
INSERT INTO INT_DOCATH_CONFIG VALUES ('BASRA', 'ov', 'basra_share\reports', 'tmp', '', '', 'WORKGROUP\nobody');
