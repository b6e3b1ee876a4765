-- Parameter database (the Jet file): line items, sums and chart of the eCDF filing.
-- Taken as it is by sqlite3 and by MariaDB.
CREATE TABLE RUBRIQUE_BILAN (
    IDTypeDocument INT,
    Code VARCHAR(20),
    CodeParent VARCHAR(20),
    Libelle1 VARCHAR(255),
    CodeReference VARCHAR(10),
    CodeTraiterExerciceN VARCHAR(10),
    CodeTraiterExerciceN_1 VARCHAR(10),
    ValeurPositive BOOLEAN,
    IDSensCalcul SMALLINT,
    DebutValidite INT,
    FinValidite INT
);
CREATE TABLE RUBRIQUE_SUM (
    ID SMALLINT,
    IDTypeDocument INT,
    Code VARCHAR(20),
    CodeTraiterValeur1 VARCHAR(10),
    CodeTraiterValeur2 VARCHAR(10),
    IDSensCalcul SMALLINT,
    DoitEtreAfficher BOOLEAN,
    ValeurPositive BOOLEAN,
    DebutValidite INT,
    FinValidite INT
);
CREATE TABLE RUBRIQUE_SUM_ITEM (
    IDRubriqueSum SMALLINT,
    CodeTraiterValeur VARCHAR(10),
    ListeRubriques VARCHAR(1000)
);
CREATE TABLE PLAN_COMPTABLE (
    IDTypeDocument INT,
    Code VARCHAR(20),
    CodeParent VARCHAR(20),
    CodeTraiterSoldeNetD VARCHAR(10),
    CodeTraiterSoldeNetC VARCHAR(10),
    DoitEtreAfficher BOOLEAN,
    DebutValidite INT,
    FinValidite INT
);
CREATE TABLE TABLEAU_PASSAGE (
    IDTypeDocument INT,
    CodeBilan VARCHAR(20),
    CodePCN VARCHAR(20)
);
