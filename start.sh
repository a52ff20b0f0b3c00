#!/usr/bin/env bash
# Starts the web API stand-in (stubs/Server) and the app (host/) together; type commands into the app.
set -euo pipefail
cd "$(dirname "$0")"
port="${PELNETIX_PORT:-5080}"
dotnet build host/Host.csproj -v quiet -nologo >/dev/null
dotnet build stubs/Server/Server.csproj -v quiet -nologo >/dev/null
dotnet stubs/Server/bin/Debug/net10.0/Pelnetix.Server.dll --urls "http://127.0.0.1:$port" >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
export PELNETIX_API_BASE_URL="http://127.0.0.1:$port/" PELNETIX_API_VERSION="v1"
export LOGDNA_INGESTION_URL="http://127.0.0.1:$port/logs/ingest"
dotnet host/bin/Debug/net10.0/Pelnetix.Host.dll
