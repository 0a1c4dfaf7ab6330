#!/usr/bin/env bash
# Starts the stand-ins the example needs (SQL Server loaded with the database script, FTP, Android face terminal),
# runs the example, and stops them.
set -euo pipefail
cd "$(dirname "$0")/.."
work=/tmp/quamenex-example; rm -rf "$work"; mkdir -p "$work/ftp"
dotnet build example/QuameNex.Example.csproj -nologo -v q >/dev/null
dotnet build stubs/Devices/QuameNex.Stubs.Devices.csproj -nologo -v q >/dev/null
dotnet build stubs/SqlServer/QuameNex.Stubs.SqlServer.csproj -nologo -v q >/dev/null
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/QuameNex.Stubs.SqlServer.dll --port 14330 --db "$work/QuameNex.db" --script QuameNex.Dal/db/QuameNex.sql > "$work/sql.log" 2>&1 & pids+=($!)
stubs/ftp.sh "$work/ftp" 2121 ftpuser ftppass > "$work/ftp.log" 2>&1 & pids+=($!)
dotnet stubs/Devices/bin/Debug/net10.0/QuameNex.Stubs.Devices.dll --ftp-root "$work/ftp" --android 127.0.0.1 > "$work/devices.log" 2>&1 & pids+=($!)
for i in $(seq 50); do grep -q listening "$work/sql.log" 2>/dev/null && break; sleep 0.2; done
sleep 1
dotnet example/bin/Debug/net10.0/QuameNex.Example.dll
