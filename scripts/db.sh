#!/usr/bin/env bash
# Installs PostgreSQL 15 when missing, starts its cluster and gives the postgres role the password
# that src/appsettings.json names.
set -euo pipefail
if [ ! -x /usr/lib/postgresql/15/bin/postgres ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 >/dev/null
fi
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main >/dev/null
pg_lsclusters -h | grep -q '^15 *main .* online' || pg_ctlcluster 15 main start
su postgres -c "psql -q -c \"ALTER ROLE postgres PASSWORD 'postgres'\""
