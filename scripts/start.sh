#!/usr/bin/env bash
# Starts the example host on http://127.0.0.1:5080 against PostgreSQL (default) or MariaDB.
# Usage: scripts/start.sh [postgres|mariadb]
set -euo pipefail
cd "$(dirname "$0")/.."
case ${1:-postgres} in
  postgres) bash scripts/db.sh postgres; export Database__Driver=PostgreSql ;;
  mariadb) bash scripts/db.sh mariadb; export Database__Driver=MySql ;;
  *) echo "usage: $0 [postgres|mariadb]" >&2; exit 2 ;;
esac
exec dotnet run --project example/Example.csproj
