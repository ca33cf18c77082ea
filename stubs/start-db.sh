#!/usr/bin/env bash
# Stand-in host for the Oracle database: installs Debian's MariaDB server when it is missing, starts it
# on this machine, makes a fresh database "milevio" with its user, and loads src/schema.sql.
# The default connection string of the tests and the example (MILEVIO_CONNECTION) points here.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null

mariadb -u root <<'SQL'
DROP DATABASE IF EXISTS milevio;
CREATE DATABASE milevio;
CREATE USER IF NOT EXISTS 'milevio'@'localhost' IDENTIFIED BY 'milevio';
GRANT ALL ON milevio.* TO 'milevio'@'localhost';
SQL
mariadb -u root milevio < src/schema.sql
echo "MariaDB is up with a fresh milevio database"
