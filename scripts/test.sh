#!/usr/bin/env bash
# Installs, starts the application, runs the tests against it over HTTP, stops it.
# Exits with the tests' status.
ROOT=$(cd "$(dirname "$0")/.." && pwd)
bash "$ROOT/scripts/install.sh" || exit 1
if ! bash "$ROOT/scripts/start.sh"; then
    bash "$ROOT/scripts/stop.sh"
    exit 1
fi
dotnet test "$ROOT/tests/RiceMillManagement.Tests"
status=$?
bash "$ROOT/scripts/stop.sh"
exit $status
