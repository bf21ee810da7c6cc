#!/usr/bin/env bash
# Stand-in for the Oracle database: MariaDB from Debian's mariadb-server, every connection in
# sql_mode=ORACLE. Installs it if missing, starts it, loads db/schema.sql, creates the project's
# login (seller/seller, as in the App.config files) and adds TO_NUMBER(varchar), which Oracle has
# and MariaDB 10.11 lacks, in the login's default database SELLER_RUNNING.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mariadbd >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
printf '[mysqld]\nsql_mode=ORACLE\n' > /etc/mysql/mariadb.conf.d/90-oracle-mode.cnf
mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mariadb -e "SET GLOBAL sql_mode='ORACLE'"
mariadb < db/schema.sql
mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'seller'@'localhost' IDENTIFIED BY 'seller';
GRANT ALL ON SELLER_RUNNING.* TO 'seller'@'localhost';
GRANT ALL ON SELLER_STORAGE.* TO 'seller'@'localhost';
GRANT ALL ON SELLER_HISTORY.* TO 'seller'@'localhost';
GRANT ALL ON UNIFORMSEND_STORAGE.* TO 'seller'@'localhost';
GRANT ALL ON HIGHWAY_STORAGE.* TO 'seller'@'localhost';
DELIMITER //
CREATE OR REPLACE FUNCTION SELLER_RUNNING.TO_NUMBER(V VARCHAR2) RETURN NUMBER DETERMINISTIC AS
BEGIN
  RETURN CAST(V AS DECIMAL(38,10));
END;
//
SQL
echo "MariaDB (sql_mode=ORACLE) is up with the seller schema"
