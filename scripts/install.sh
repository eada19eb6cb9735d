#!/usr/bin/env bash
# Installs what the application needs on this machine (Debian), when it is missing.
set -e
need=()
command -v mono >/dev/null 2>&1 && command -v mcs >/dev/null 2>&1 || need+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null 2>&1 || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null 2>&1 || [ -x /usr/sbin/nginx ] || need+=(nginx-light)
[ -x /usr/lib/postgresql/15/bin/postgres ] && command -v pg_dump >/dev/null 2>&1 || need+=(postgresql)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}"
fi
