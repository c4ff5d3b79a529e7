-- Test data: the sample batches 101 (R) and 201 (C), a consolidated batch 202 whose file name the
-- run cannot split, and upload configs on the share \\tmp\backend_tests\share.
INSERT INTO BASRA_REPORTNAME_FTP VALUES (101, 'FLEET1', 3, 'FLEET1_Mar_2021.pdf', 2, 2021);
INSERT INTO BASARA_RPTCONSOLIDATE_TOOL VALUES (2, 1, 'Jun', 2021, 'Fleet book', 201, 1);
INSERT INTO BASARA_RPTCONSOLIDATE_TOOL VALUES (2, 1, 'Jun', 2021, 'Fleet book', 202, 1);
INSERT INTO INT_DOCATH_CONFIG VALUES ('BASRA', 'ov', 'backend_tests\share', 'tmp', '', '', 'WORKGROUP\nobody');
INSERT INTO INT_DOCATH_CONFIG VALUES ('CHOICE', 'US', 'backend_tests\share', 'tmp', '', '', 'WORKGROUP\nobody');
INSERT INTO INT_DOCATH_CONFIG VALUES ('NOACCOUNT', 'US', 'backend_tests\share', 'tmp', '', '', 'WORKGROUP\nno_such_account');
