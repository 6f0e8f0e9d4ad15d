-- The shop's store database: the products and bottles that AktualizacjaPage takes, and the tables
-- that the two send pages write a sheet into.
CREATE TABLE butelki (
    butelki_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    butelki_ean VARCHAR(50) NOT NULL,
    butelki_nazwa VARCHAR(100) NOT NULL,
    butelki_puste INT NOT NULL,
    butelki_pelne INT NOT NULL,
    butelki_litry INT NOT NULL,
    butelki_akt TINYINT NOT NULL DEFAULT 1
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE plu (
    pluid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ean VARCHAR(50) NOT NULL,
    nrplu INT NOT NULL,
    nazwa VARCHAR(100) NOT NULL,
    cena DECIMAL(10,2) NOT NULL,
    cenaz DECIMAL(10,2) NOT NULL,
    stany DECIMAL(12,3) NOT NULL,
    jm VARCHAR(10) NOT NULL,
    akt TINYINT NOT NULL DEFAULT 1
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE nr (
    nr_id INT NOT NULL PRIMARY KEY,
    nr_nr INT NOT NULL
) DEFAULT CHARSET=utf8mb4;
INSERT INTO nr (nr_id, nr_nr) VALUES (1, 0);

CREATE TABLE spisSTD (
    spisSTD_nr INT NOT NULL,
    spisSTD_ean VARCHAR(50),
    spisSTD_nazwa VARCHAR(100),
    spisSTD_ilosc DOUBLE NOT NULL,
    spisSTD_cena VARCHAR(20),
    spisSTD_spisID INT NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE spis (
    spis_nr INT NOT NULL,
    spis_ean VARCHAR(50),
    spis_nazwa VARCHAR(100),
    spis_litry INT NOT NULL,
    spis_pelne INT NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE spis_nr (
    spisnr_nr INT NOT NULL,
    spisnr_nazwa VARCHAR(100),
    spisnr_rodzaj INT NOT NULL
) DEFAULT CHARSET=utf8mb4;
