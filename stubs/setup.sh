#!/bin/bash
# Stand-in for the product's SQL Server: MariaDB, reached through ODBC under the driver name
# "SQL Server". Run as root; safe to run again.
set -e
cd "$(dirname "$0")"

if ! dpkg -s mariadb-server odbc-mariadb unixodbc > /dev/null 2>&1
then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server odbc-mariadb unixodbc
fi

printf '[SQL Server]\nDescription=MariaDB standing in for SQL Server\nDriver=%s\n' \
    "$(find /usr/lib -name libmaodbc.so | head -n 1)" > /tmp/ms_reports_driver.ini
odbcinst -i -d -f /tmp/ms_reports_driver.ini > /dev/null

service mariadb start

mariadb -e "CREATE DATABASE IF NOT EXISTS ms_reports;
CREATE USER IF NOT EXISTS 'report_importer'@'localhost' IDENTIFIED BY 'report-importer';
GRANT ALL ON ms_reports.* TO 'report_importer'@'localhost';"
mariadb ms_reports < database.sql
