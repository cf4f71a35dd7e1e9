#!/usr/bin/env bash
# bash run.sh test      builds everything and runs the tests against the SQL Server stand-in
# bash run.sh example   builds everything and opens the example window with the stand-in
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth
fi
dotnet build tests/Access.Tests.csproj -o build/tests
dotnet build example/Example.csproj -o build/example
export MONO_IOMAP=all

# Starts the SQL Server stand-in on a free port with the script $1, and points the DB key of
# the .config file $2 at it.
start_server() {
    port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
    python3 stubs/sqlserver/server.py "$port" "$1" &
    server=$!
    trap 'kill $server 2>/dev/null' EXIT
    until python3 -c "import socket; socket.create_connection(('127.0.0.1', $port))" 2>/dev/null; do
        kill -0 $server
        sleep 0.2
    done
    sed -i "s/Data Source=127.0.0.1,[0-9]*/Data Source=127.0.0.1,$port/" "$2"
}

case "${1:-test}" in
test)
    start_server tests/schema.sql build/tests/Access.Tests.dll.config
    runner=$(dotnet nuget locals global-packages --list | sed "s/^global-packages: //")xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
    cd build/tests
    xvfb-run -a mono "$runner" Access.Tests.dll -parallel none
    ;;
example)
    start_server example/data.sql build/example/Example.exe.config
    cd build/example
    if [ -n "${DISPLAY:-}" ]; then mono Example.exe; else xvfb-run -a mono Example.exe; fi
    ;;
esac
