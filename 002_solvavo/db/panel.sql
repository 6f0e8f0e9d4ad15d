-- The panel: the accounts that UstawieniaPage signs in with and that name each shop's store server.
CREATE TABLE accounts (
    iduzyt INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(50) NOT NULL UNIQUE,
    password VARCHAR(100) NOT NULL,
    alko TINYINT NOT NULL DEFAULT 0,
    std TINYINT NOT NULL DEFAULT 0,
    spr TINYINT NOT NULL DEFAULT 0,
    serwer VARCHAR(100) NOT NULL,
    baza VARCHAR(64) NOT NULL,
    bazauzyt VARCHAR(64) NOT NULL,
    bazapass VARCHAR(64) NOT NULL,
    bazaport INT NOT NULL DEFAULT 3306
) DEFAULT CHARSET=utf8mb4;
