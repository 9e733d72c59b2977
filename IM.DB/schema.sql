-- The tables that IM.Logic's IMDatabase queries, loaded into the database that Database.cs names.
CREATE TABLE IF NOT EXISTS account_info (
    account_id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    account VARCHAR(32) NOT NULL,
    pwd VARCHAR(64) NOT NULL
);

-- Columns in the order that GetAccountDetail reads them.
CREATE TABLE IF NOT EXISTS account_detail (
    account_id INT NOT NULL PRIMARY KEY,
    pet_name VARCHAR(32) NOT NULL DEFAULT '',
    grade INT NOT NULL DEFAULT 0,
    last_login_ip VARCHAR(20) NOT NULL DEFAULT '',
    motto VARCHAR(128) NOT NULL DEFAULT '',
    sex TINYINT UNSIGNED NOT NULL DEFAULT 0,
    year INT NOT NULL DEFAULT 0,
    month TINYINT UNSIGNED NOT NULL DEFAULT 0,
    day TINYINT UNSIGNED NOT NULL DEFAULT 0,
    age TINYINT UNSIGNED NOT NULL DEFAULT 0,
    xiaosheng VARCHAR(2) NOT NULL DEFAULT '',
    star VARCHAR(10) NOT NULL DEFAULT '',
    blood VARCHAR(4) NOT NULL DEFAULT '',
    country VARCHAR(20) NOT NULL DEFAULT '',
    province VARCHAR(20) NOT NULL DEFAULT '',
    city VARCHAR(20) NOT NULL DEFAULT ''
);
