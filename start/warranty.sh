#!/usr/bin/env bash
# Warranty checker example (004): an app folder with the detection stand-ins, the host-program
# stand-in copied to /netsh.exe and /regsvr32.exe, a registry of its own unless MONO_REGISTRY_PATH is set.
set -euo pipefail
cd "$(dirname "$0")/.."
host=stubs/HostProgram/bin/Release/net48/HostProgram.exe
app="$(mktemp -d)"
cp "$host" /netsh.exe
cp "$host" /regsvr32.exe
cp "$host" "$app/HPDeviceDetection3.exe"
cp stubs/DeviceDetectionCOMLib/bin/Release/net48/Interop.DeviceDetectionCOMLib.dll "$app/"
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
exec mono examples/WarrantyExample/bin/Release/net48/WarrantyExample.exe "$app" "$@"
