#!/usr/bin/env bash
# Starts the local database servers the example host and the tests use, on loopback only, and
# makes sure the user "jalvavik" (password "jalvavik") and the database "jalvavik" exist.
# Usage: scripts/db.sh [postgres|mariadb|all]   (default: all)
set -euo pipefail
what=${1:-all}

start_postgres() {
  pg_lsclusters -h | grep -q '^15 main .* online' || pg_ctlcluster 15 main start
  su postgres -c "psql -v ON_ERROR_STOP=1 -q" <<'SQL'
SELECT 'CREATE ROLE jalvavik LOGIN CREATEDB PASSWORD ''jalvavik''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'jalvavik')\gexec
SELECT 'CREATE DATABASE jalvavik OWNER jalvavik' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'jalvavik')\gexec
SQL
}

start_mariadb() {
  if ! command -v mariadbd >/dev/null; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
  fi
  mariadb-admin ping >/dev/null 2>&1 || service mariadb start >/dev/null
  mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'jalvavik'@'127.0.0.1' IDENTIFIED BY 'jalvavik';
CREATE USER IF NOT EXISTS 'jalvavik'@'localhost' IDENTIFIED BY 'jalvavik';
GRANT ALL PRIVILEGES ON *.* TO 'jalvavik'@'127.0.0.1';
GRANT ALL PRIVILEGES ON *.* TO 'jalvavik'@'localhost';
CREATE DATABASE IF NOT EXISTS jalvavik;
SQL
}

case $what in
  postgres) start_postgres ;;
  mariadb) start_mariadb ;;
  all) start_postgres; start_mariadb ;;
  *) echo "usage: $0 [postgres|mariadb|all]" >&2; exit 2 ;;
esac
