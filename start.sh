#!/usr/bin/env bash
# Starts what the payroll component needs on this machine: PostgreSQL 15 with the zentara database
# (db/schema.sql, then the other db/*.sql) and the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433.
# RESET_DB=1 drops and recreates the database first.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all

dotnet build src -c Release -v q -nologo
dotnet build stubs/SqlServer -c Release -v q -nologo

pg_ctlcluster 15 main start 2>/dev/null || true
until su postgres -c "pg_isready -q -h 127.0.0.1"; do sleep 1; done
psql_admin() { su postgres -c "psql -q -v ON_ERROR_STOP=1 $*"; }
if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='zentara'\"")" ]; then
  psql_admin "-c \"CREATE ROLE zentara LOGIN SUPERUSER PASSWORD 'zentara'\""
fi
if [ "${RESET_DB:-}" = 1 ]; then
  pkill -f SqlServerStandIn.exe 2>/dev/null && sleep 1 || true
  psql_admin "-c 'DROP DATABASE IF EXISTS zentara'"
fi
if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='zentara'\"")" ]; then
  psql_admin "-c 'CREATE DATABASE zentara OWNER zentara'"
  for f in db/schema.sql $(ls db/*.sql | grep -v db/schema.sql); do
    PGPASSWORD=zentara psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U zentara -d zentara -f "$f"
  done
fi

if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  nohup mono stubs/SqlServer/bin/Release/net48/SqlServerStandIn.exe > /tmp/sqlserver-standin.log 2>&1 &
  until (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do sleep 1; done
fi
# --- SMTP stand-in (stubs/Smtp) ---

# --- web start (web/): fastcgi-mono-server4 and nginx ---

echo "started: PostgreSQL, SQL Server stand-in on 127.0.0.1:1433"
