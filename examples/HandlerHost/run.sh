#!/usr/bin/env bash
# Runs the HandlerHost example on an input file (default: sample.json beside this script) with the
# panorama stand-in (stubs/Panorama) started on 127.0.0.1:10012 for the run and stopped after it.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
input="$(realpath "${1:-$here/sample.json}")"
cd "$here/../.."
dotnet build -v q -nologo stubs/Panorama/Panorama.csproj >/dev/null
dotnet build -v q -nologo examples/HandlerHost/HandlerHost.csproj >/dev/null
dotnet stubs/Panorama/bin/Debug/net10.0/Panorama.dll 10012 &
panorama=$!
trap 'kill $panorama 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/10012) 2>/dev/null && break; sleep 0.2; done
mono examples/HandlerHost/bin/Debug/net48/HandlerHost.exe "$input"
