#!/usr/bin/env bash
# Builds everything and runs the tests against fresh databases on the local PostgreSQL and MariaDB.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh all
dotnet test Jalvavik.Api.PersonalInfo.sln "$@"
