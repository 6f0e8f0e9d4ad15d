#!/usr/bin/env bash
# Builds the app and runs every test, with the panel and store databases on a MariaDB server of
# its own (127.0.0.1, a data folder in /tmp), stopped at the end. Given a command, it runs that
# command against the same server instead of the tests.
set -euo pipefail
export PATH="$PATH:/usr/sbin"
cd "$(dirname "$0")/.."
port=${SOLVAVO_TEST_PORT:-33061}
dane=$(mktemp -d)
gniazdo="$dane/mysql.sock"
mariadb-install-db --no-defaults --datadir="$dane/db" --user="$(id -un)" --auth-root-authentication-method=socket >/dev/null
mariadbd --no-defaults --datadir="$dane/db" --socket="$gniazdo" --pid-file="$dane/pid" --user="$(id -un)" \
    --bind-address=127.0.0.1 --port="$port" --skip-name-resolve >"$dane/log" 2>&1 &
serwer=$!
trap 'mariadb-admin --no-defaults --socket="$gniazdo" -uroot shutdown 2>/dev/null || kill $serwer; wait $serwer || true; rm -rf "$dane"' EXIT
for _ in $(seq 60); do
    mariadb-admin --no-defaults --socket="$gniazdo" -uroot ping >/dev/null 2>&1 && break
    sleep 1
done
mariadb --no-defaults --socket="$gniazdo" -uroot <<SQL
DELETE FROM mysql.global_priv WHERE User = '';
FLUSH PRIVILEGES;
CREATE DATABASE panel;
CREATE DATABASE sklep;
CREATE USER 'solvavo'@'127.0.0.1' IDENTIFIED BY 'solvavo';
GRANT ALL ON panel.* TO 'solvavo'@'127.0.0.1';
GRANT ALL ON sklep.* TO 'solvavo'@'127.0.0.1';
SQL
mariadb --no-defaults --socket="$gniazdo" -uroot panel < 002_solvavo/db/panel.sql
mariadb --no-defaults --socket="$gniazdo" -uroot sklep < 002_solvavo/db/sklep.sql
export SOLVAVO_PANEL="SERVER=127.0.0.1;PORT=$port;DATABASE=panel;UID=solvavo;PASSWORD=solvavo;CharSet=utf8;"
if [ $# -eq 0 ]; then set -- dotnet test tests; fi
"$@"
