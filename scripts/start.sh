#!/usr/bin/env bash
# Builds and starts the whole application in the background:
# PostgreSQL, the SQL Server stand-in (stubs/SqlServer), fastcgi-mono-server4 for src/ and nginx on
# http://127.0.0.1:8080/. Returns once Login.aspx answers. scripts/stop.sh stops it again.
set -e
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/.run
mkdir -p "$RUN/backup/D/SQLBackup"
bash "$ROOT/scripts/install.sh"

dotnet build "$ROOT/src/RiceMillManagement.csproj" -nologo -v q
dotnet build "$ROOT/stubs/SqlServer" -nologo -v q -o "$RUN/stub"

# PostgreSQL and the role the stand-in uses
if ! pg_lsclusters -h | grep -q "^15 *main .*online"; then
    pg_ctlcluster 15 main start
    touch "$RUN/started-postgres"
fi
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='ricemill'\"" | grep -q 1 ||
    su postgres -c "psql -c \"CREATE ROLE ricemill LOGIN SUPERUSER PASSWORD 'ricemill'\""

wait_for() { # url-or-port, seconds
    for _ in $(seq "$2"); do
        if [[ $1 == http* ]]; then curl -sf -o /dev/null "$1" && return 0
        else (echo > "/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; fi
        sleep 1
    done
    echo "not answering: $1" >&2; return 1
}

SQLSTUB_BACKUP_ROOT="$RUN/backup" nohup dotnet "$RUN/stub/SqlServer.dll" "$ROOT/src/App_Data/LorroVikDB.sql" \
    > "$RUN/stub.log" 2>&1 &
echo $! > "$RUN/stub.pid"
wait_for 1433 60

MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$ROOT/src/" /socket=tcp:127.0.0.1:9000 \
    > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
wait_for 9000 60

sed -e "s|@ROOT@|$ROOT|g" -e "s|@RUN@|$RUN|g" "$ROOT/scripts/nginx.conf" > "$RUN/nginx.conf"
nginx -c "$RUN/nginx.conf"
wait_for http://127.0.0.1:8080/Login.aspx 180
echo "Rice Mill Management is running on http://127.0.0.1:8080/"
