#!/usr/bin/env bash
# Starts the content server (stubs/server on 127.0.0.1:8765) and the app together; commands come from
# the file given (or are typed). OFFLINE=1 starts the app without the server.
set -eu
cd "$(dirname "$0")/.."
if [ -z "${OFFLINE:-}" ]; then
  python3 -m http.server --bind 127.0.0.1 8765 --directory stubs/server > /dev/null 2>&1 &
  server=$!
  trap 'kill $server' EXIT
  sleep 0.5
fi
dotnet run --project example/Start -- run/persistent < "${1:-/dev/stdin}"
