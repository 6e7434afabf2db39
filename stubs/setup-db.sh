#!/bin/bash
# Starts the local PostgreSQL server and creates the role, database and tables that the example
# project and the tests use (ODBC driver "PostgreSQL Unicode"). Safe to run again.
set -e
cluster=$(pg_lsclusters -h | awk 'NR==1 {print $1" "$2}')
pg_ctlcluster $cluster start 2>/dev/null || true
until pg_isready -q -h localhost; do sleep 1; done
su postgres -c "psql -tAc \"select 1 from pg_roles where rolname='backend'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"create role backend login password 'backend'\""
su postgres -c "psql -tAc \"select 1 from pg_database where datname='backend'\"" | grep -q 1 ||
  su postgres -c "createdb -O backend backend"
PGPASSWORD=backend PGOPTIONS="--client-min-messages=warning" psql -q -h localhost -U backend -d backend -f "$(dirname "$0")/../example/schema.sql"
