#!/usr/bin/env bash
# Stops what scripts/start.sh started, by the process ids it saved.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=$ROOT/.run
[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null
for name in fastcgi stub; do
    if [ -f "$RUN/$name.pid" ]; then
        kill "$(cat "$RUN/$name.pid")" 2>/dev/null
        rm -f "$RUN/$name.pid"
    fi
done
if [ -f "$RUN/started-postgres" ]; then
    pg_ctlcluster 15 main stop
    rm -f "$RUN/started-postgres"
fi
exit 0
