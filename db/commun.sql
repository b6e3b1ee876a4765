-- Common database (HFSQL): the company files, the filing agent and the line-to-account mapping.
-- Taken as it is by sqlite3 and by MariaDB.
CREATE TABLE SOCIETE (
    Code VARCHAR(20),
    TypePlan INT,
    CheminDonnees VARCHAR(255),
    NomDeLaBase VARCHAR(64)
);
CREATE TABLE PARAMS_INTRASTAT (
    Matricule VARCHAR(20),
    RegistreCom VARCHAR(20),
    NumeroTVA VARCHAR(20),
    PrefixeCDF VARCHAR(10)
);
CREATE TABLE RUBRIQUE_BILAN_PCN_DETAIL (
    IDConfigPCN INT,
    IDTypeDocument INT,
    CodeBIL_PCN VARCHAR(20),
    IdftRUB_PCN INT
);
CREATE TABLE RUBRIQUES_PCN (
    Idft INT,
    Code VARCHAR(20)
);
