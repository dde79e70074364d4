#!/usr/bin/env bash
# Installs what the suite needs from Debian's packages, starts PostgreSQL and creates the suite's
# database "wtsuite" (user wt) anew from the shipped schema. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
need=()
for p in mono-devel libgdiplus xvfb xauth postgresql; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
for i in $(seq 1 30); do su postgres -c "pg_isready -q" && break; sleep 1; done
su postgres -c "PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS wtsuite;
DROP ROLE IF EXISTS wt;
CREATE ROLE wt LOGIN PASSWORD 'wt';
CREATE DATABASE wtsuite OWNER wt;
SQL
PGPASSWORD=wt psql -q -v ON_ERROR_STOP=1 -h localhost -U wt -d wtsuite -f 003_GalviDex/src/WTMakeList/WTDatabase.sql
