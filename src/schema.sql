-- MileVio schema, in Oracle syntax as MariaDB's sql_mode=ORACLE loads it (stubs/start-db.sh loads it).
SET sql_mode=ORACLE;

CREATE SEQUENCE DNS_FILE_NO_SEQ START WITH 1 INCREMENT BY 1;

CREATE TABLE file_process_log (
    LOAD_DATE         DATE,
    FILE_TYPE         VARCHAR2(50),
    FILE_ID           VARCHAR2(50),
    FILE_NAME         VARCHAR2(255),
    FILE_NUMBER       NUMBER(10),
    START_TIME        VARCHAR2(8),
    END_TIME          VARCHAR2(8),
    NUM_RECORDS       NUMBER(10),
    PROCESSING_STATUS VARCHAR2(3)
);

CREATE TABLE application_jobs (
    job_name     VARCHAR2(100),
    status       VARCHAR2(50),
    current_uid  NUMBER(10),
    file_name    VARCHAR2(255),
    rc_code      VARCHAR2(50),
    re_code      VARCHAR2(50),
    recon_date   VARCHAR2(50),
    start_method VARCHAR2(50)
);

DELIMITER /
CREATE PACKAGE job_util AS
    PROCEDURE begin_job_processing(p_current_uid IN NUMBER, p_job_name IN VARCHAR2, p_file_name IN VARCHAR2,
                                   p_rc_code IN VARCHAR2, p_re_code IN VARCHAR2, p_recon_date IN VARCHAR2,
                                   p_start_method IN VARCHAR2);
    PROCEDURE end_job_processing(p_job_name IN VARCHAR2, p_response IN VARCHAR2);
END;
/
CREATE PACKAGE BODY job_util AS
    PROCEDURE begin_job_processing(p_current_uid IN NUMBER, p_job_name IN VARCHAR2, p_file_name IN VARCHAR2,
                                   p_rc_code IN VARCHAR2, p_re_code IN VARCHAR2, p_recon_date IN VARCHAR2,
                                   p_start_method IN VARCHAR2) AS
    BEGIN
        INSERT INTO application_jobs (job_name, status, current_uid, file_name, rc_code, re_code, recon_date, start_method)
        VALUES (p_job_name, 'STARTED', p_current_uid, p_file_name, p_rc_code, p_re_code, p_recon_date, p_start_method);
    END;

    PROCEDURE end_job_processing(p_job_name IN VARCHAR2, p_response IN VARCHAR2) AS
    BEGIN
        UPDATE application_jobs SET status = p_response
        WHERE job_name = p_job_name AND status IN ('STARTED', 'RUNNING');
    END;
END;
/
DELIMITER ;
