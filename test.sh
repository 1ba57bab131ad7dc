#!/usr/bin/env bash
# The README's test command: installs what is missing (Mono, libgdiplus, PostgreSQL,
# Parse Server's npm packages), starts PostgreSQL, Parse Server and the live hub stand-in,
# builds the solution, runs the tests and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
export MONO_IOMAP=all

if ! command -v mono >/dev/null || ! ldconfig -p | grep -q libgdiplus || ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete libgdiplus postgresql >/dev/null
fi
[ -d parse-server/node_modules ] || (cd parse-server && npm ci --no-audit --no-fund)

started_pg=""
if ! pg_lsclusters -h | grep -q online; then
    pg_ctlcluster 15 main start
    started_pg=1
fi
pids=()
cleanup() {
    for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
    [ -z "$started_pg" ] || pg_ctlcluster 15 main stop
}
trap cleanup EXIT

psql_admin() { runuser -u postgres -- psql -qtAc "$1"; }
[ "$(psql_admin "SELECT 1 FROM pg_roles WHERE rolname='alrolin'")" = 1 ] || psql_admin "CREATE ROLE alrolin LOGIN PASSWORD 'alrolin'"
[ "$(psql_admin "SELECT 1 FROM pg_database WHERE datname='alrolin'")" = 1 ] || psql_admin "CREATE DATABASE alrolin OWNER alrolin"

(cd parse-server && exec node_modules/.bin/parse-server config.json) > /tmp/alrolin-parse-server.log 2>&1 &
pids+=($!)
node stubs/SlideHub/slidehub.js > /tmp/alrolin-slidehub.log 2>&1 &
pids+=($!)
for _ in $(seq 60); do
    curl -sf http://127.0.0.1:1337/parse/health >/dev/null && break
    sleep 1
done

dotnet build AlroLin.sln -nologo -v q
dotnet test AlroLin.sln --no-build -nologo | tee /tmp/alrolin-tests.log
# One closing line for all test assemblies.
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 \1/p' /tmp/alrolin-tests.log |
    awk '{ p += $1; f += $2 } END { print p " passed, " f " failed" }'
