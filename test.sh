#!/usr/bin/env bash
# Builds and runs the tests against a throwaway PostgreSQL on 127.0.0.1:54329, stopped at the end.
set -eu
cd "$(dirname "$0")"
PATH="$PATH:$(ls -d /usr/lib/postgresql/*/bin | tail -1)"
Dados=$(mktemp -d)
Pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
[ "$(id -u)" != 0 ] || chown postgres "$Dados"
Pg initdb -D "$Dados/pg" -U postgres -A trust >/dev/null
Pg pg_ctl -D "$Dados/pg" -o "-p 54329 -c listen_addresses=127.0.0.1 -k $Dados/pg" -l "$Dados/pg.log" -w start >/dev/null
trap 'Pg pg_ctl -D "$Dados/pg" -m fast stop >/dev/null; rm -rf "$Dados"' EXIT
psql -h 127.0.0.1 -p 54329 -U postgres -qc "CREATE DATABASE ideeservice"
psql -h 127.0.0.1 -p 54329 -U postgres -d ideeservice -q -f sql/schema.sql
MONO_EVENTLOG_TYPE="local:$Dados/eventos" dotnet test tests
