#!/usr/bin/env bash
# Brings up the local measurement database: installs PostgreSQL where it is missing, starts the
# cluster, creates the role and database bigdata (password bigdata) and loads measurement.sql.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null || [ -z "$(ls /etc/postgresql 2>/dev/null)" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
version=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$version" main start >/dev/null 2>&1 || pg_ctlcluster "$version" main status >/dev/null
as_postgres() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtA $*"; }
[ "$(as_postgres "-c \"SELECT 1 FROM pg_roles WHERE rolname = 'bigdata'\"")" = 1 ] ||
    as_postgres "-c \"CREATE ROLE bigdata LOGIN PASSWORD 'bigdata'\""
[ "$(as_postgres "-c \"SELECT 1 FROM pg_database WHERE datname = 'bigdata'\"")" = 1 ] ||
    as_postgres "-c \"CREATE DATABASE bigdata OWNER bigdata\""
PGPASSWORD=bigdata PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h localhost -U bigdata -d bigdata -f measurement.sql
