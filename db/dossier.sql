-- Company database (HFSQL): identity, fiscal years, chart of accounts and balances.
-- Taken as it is by sqlite3 and by MariaDB. Dates are written as yyyyMMdd.
CREATE TABLE SOCIETE (
    Matricule VARCHAR(20),
    NumeroTVA VARCHAR(20),
    Nom1 VARCHAR(100),
    Nom2 VARCHAR(100),
    CodeDevise VARCHAR(3),
    RegistreCom VARCHAR(20),
    Rue VARCHAR(100),
    CodePays VARCHAR(2),
    CodePostal VARCHAR(10),
    Localite VARCHAR(100),
    NbEmploye INT,
    CodeLangue INT
);
CREATE TABLE EXERCICE_ENTETE (
    Annee INT,
    Date_Debut DATE,
    Date_Fin DATE
);
CREATE TABLE PLAN_COMPTABLE (
    Idft VARCHAR(20),
    CodePCN VARCHAR(20),
    NumClasse INT
);
CREATE TABLE SOLDE (
    Annee INT,
    CodePeriode INT,
    CodePC VARCHAR(20),
    IdftPC VARCHAR(20),
    MontantD DOUBLE,
    MontantC DOUBLE
);
CREATE TABLE SLDCPT_CSD (
    Annee INT,
    CodePeriode INT,
    IdftPC VARCHAR(20),
    MontantD DOUBLE,
    MontantC DOUBLE
);
CREATE TABLE WTBLCORRDLOC (
    IdTbleCorrEnt INT,
    IdftPC_Entree VARCHAR(20),
    IdftPC_Sortie VARCHAR(20)
);
CREATE TABLE WTBLCORRDDEV (
    IdTbleCorrEnt INT,
    IdftPC_Entree VARCHAR(20),
    IdftPC_Sortie VARCHAR(20)
);
