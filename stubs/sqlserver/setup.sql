-- Stands in for the central SQL Server's database: the biomarker role and database in
-- PostgreSQL, the T-SQL functions the program calls, the ERP tables it reads but never
-- creates, and demo rows. Run with psql as the postgres superuser; running it again is harmless.
-- The database is biomarker, or the one given with -v db=NAME (the tests use their own).
\set ON_ERROR_STOP on
\if :{?db}
\else
\set db biomarker
\endif
SET client_min_messages = warning;

SELECT 'CREATE ROLE biomarker LOGIN'
WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'biomarker') \gexec
ALTER ROLE biomarker LOGIN PASSWORD 'biomarker';

SELECT format('CREATE DATABASE %I OWNER biomarker', :'db')
WHERE NOT EXISTS (SELECT 1 FROM pg_database WHERE datname = :'db') \gexec

\connect :db
SET client_min_messages = warning;
SET ROLE biomarker;

CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP';
CREATE OR REPLACE FUNCTION sysdatetime() RETURNS timestamp
    LANGUAGE sql STABLE AS 'SELECT LOCALTIMESTAMP';
CREATE OR REPLACE FUNCTION year(timestamp) RETURNS int
    LANGUAGE sql IMMUTABLE AS 'SELECT CAST(EXTRACT(YEAR FROM $1) AS int)';

CREATE TABLE IF NOT EXISTS EMPRESA (
    EmpId VARCHAR(10),
    EmpNom VARCHAR(200),
    PerId INT,
    EmpBioActual SMALLINT,
    EmpBioSiguiente SMALLINT
);

CREATE TABLE IF NOT EXISTS PERSONAL (
    PersId INT,
    PersEmp VARCHAR(10),
    PersNom VARCHAR(200),
    PersNroBio INT,
    PersCi VARCHAR(50),
    PersHoraIng TIME,
    PersHoraSal TIME,
    PersHoraIngAlm TIME,
    PersHoraSalAlm TIME,
    PersHoraIngInt1 TIME,
    PersHoraSalInt1 TIME,
    PersHoraIngInt2 TIME,
    PersHoraSalInt2 TIME
);

INSERT INTO EMPRESA (EmpId, EmpNom, PerId, EmpBioActual, EmpBioSiguiente)
SELECT '1', 'EMPRESA DEMO', CAST(EXTRACT(YEAR FROM CURRENT_DATE) AS int), 1, 0
WHERE NOT EXISTS (SELECT 1 FROM EMPRESA WHERE EmpId = '1');

INSERT INTO PERSONAL (PersId, PersEmp, PersNom, PersNroBio, PersCi,
                      PersHoraIng, PersHoraSal, PersHoraIngAlm, PersHoraSalAlm,
                      PersHoraIngInt1, PersHoraSalInt1, PersHoraIngInt2, PersHoraSalInt2)
SELECT d.* FROM (VALUES
    (1, '1', 'ANA PEREZ',    101, '4512301', TIME '08:00', TIME '17:00', TIME '12:00', TIME '13:00',
     CAST(NULL AS TIME), CAST(NULL AS TIME), CAST(NULL AS TIME), CAST(NULL AS TIME)),
    (2, '1', 'LUIS ROJAS',   102, '5623402', TIME '08:00', TIME '17:00', TIME '12:00', TIME '13:00',
     NULL, NULL, NULL, NULL),
    (3, '1', 'MARIA QUISPE', 103, '6734503', TIME '08:00', TIME '17:00', TIME '12:00', TIME '13:00',
     TIME '10:00', TIME '10:15', TIME '15:00', TIME '15:15')
) AS d(PersId, PersEmp, PersNom, PersNroBio, PersCi, a, b, c, e, f, g, h, i)
WHERE NOT EXISTS (SELECT 1 FROM PERSONAL p WHERE p.PersEmp = d.PersEmp AND p.PersId = d.PersId);
