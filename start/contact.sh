#!/usr/bin/env bash
# Contact technical support module example (003): does the host's part for the module's model.
# The running assistant is a copy of sleep named HPSF; the host-program stand-in is its HPSF.exe in
# a temporary MainAppPath and logs the command line ActiveHPSA starts it with. Own registry unless
# MONO_REGISTRY_PATH is set.
# Usage: ./start.sh contact [COUNTRY [DEVICE_SERIAL [CONTACT_OPTION [REAL_TYPE [IDENTIFIER]]]]]
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
app="$(mktemp -d)"
cp stubs/HostProgram/bin/Release/net48/HostProgram.exe "$app/HPSF.exe"
cp /bin/sleep "$app/HPSF"
"$app/HPSF" 60 &
running=$!
trap 'kill $running 2>/dev/null; rm -rf "$app"' EXIT
mono examples/ContactExample/bin/Release/net48/ContactExample.exe "${1:-US}" "$app" "${2:-CN12345678}" "${@:3}"
for i in $(seq 50); do [ -s "$app/HPSF.log" ] && break; sleep 0.1; done
[ -s "$app/HPSF.log" ] || echo "HPSF.exe was not started"
