#!/usr/bin/env bash
# Installs PostgreSQL when the machine lacks it, starts it, makes the role and database edl and
# loads schema.sql and sample.sql; it can run again.
set -e
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null; then
  apt-get update && apt-get install -y postgresql
fi
# A machine image may keep a stopped server's socket lock, which blocks the start once its pid is reused.
pg_lsclusters -h | grep -q online || rm -f /var/run/postgresql/.s.PGSQL.*.lock
service postgresql start
PSQL="psql -v ON_ERROR_STOP=1"
[ "$(id -u)" = 0 ] && PSQL="runuser -u postgres -- $PSQL"
$PSQL -tc "SELECT 1 FROM pg_roles WHERE rolname = 'edl'" | grep -q 1 || $PSQL -c "CREATE ROLE edl LOGIN PASSWORD 'edl'"
$PSQL -tc "SELECT 1 FROM pg_database WHERE datname = 'edl'" | grep -q 1 || $PSQL -c "CREATE DATABASE edl OWNER edl"
PGPASSWORD=edl psql -q -v ON_ERROR_STOP=1 -h localhost -U edl -d edl -f schema.sql -f sample.sql
