#!/usr/bin/env bash
# Starts stubs/Server on its sample data on 127.0.0.1, waits until it answers, then runs the example
# on that address; extra arguments (--ios) go to the example. The server stops when the example ends.
set -euo pipefail
cd "$(dirname "$0")/.."
porta=${PORTA:-5080}
dotnet build stubs/Server -v q -nologo >&2
dotnet build example -v q -nologo >&2
dotnet stubs/Server/bin/Debug/net10.0/Server.dll "$PWD/stubs/Server/dati.json" --urls "http://127.0.0.1:$porta" >/dev/null &
server=$!
trap 'kill $server' EXIT
until curl -sf "http://127.0.0.1:$porta/api/GetVersionServerTest" >/dev/null; do sleep 0.3; done
dotnet example/bin/Debug/net10.0/example.dll "http://127.0.0.1:$porta/" "$@"
