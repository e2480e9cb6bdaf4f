#!/bin/sh
# Starts the local PostgreSQL server with an empty stand-in for Holdem Manager's
# database: role hud (password hud) owning database holdem, loaded with holdem_manager.sql.
set -e
cd "$(dirname "$0")"
pg_lsclusters -h | grep -q online || pg_ctlcluster $(pg_lsclusters -h | awk 'NR==1 {print $1, $2}') start
su postgres -c 'psql -q' <<'SQL'
DROP DATABASE IF EXISTS holdem WITH (FORCE);
DROP ROLE IF EXISTS hud;
CREATE ROLE hud LOGIN PASSWORD 'hud';
CREATE DATABASE holdem OWNER hud;
SQL
PGPASSWORD=hud psql -q -h localhost -U hud -d holdem -v ON_ERROR_STOP=1 -f holdem_manager.sql
