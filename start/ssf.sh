#!/usr/bin/env bash
# The product detection service (001) with the stand-in web server (product identification).
# Uses the device list named by DEVICE_DETECTION_LIST, else start/devices.txt.
set -euo pipefail
cd "$(dirname "$0")/.."
export DEVICE_DETECTION_LIST="${DEVICE_DETECTION_LIST:-$PWD/start/devices.txt}"
mono stubs/WebServer/bin/Release/net48/WebServer.exe http://localhost:8089/ &
web=$!
mono IXVEVO.SSF.Controllers.ProductDetection/bin/Release/net48/IXVEVO.SSF.Controllers.ProductDetection.exe &
ssf=$!
trap 'kill $web $ssf 2>/dev/null' EXIT
trap 'exit 130' INT TERM
echo "Devices from $DEVICE_DETECTION_LIST; stand-in web server pid $web, service pid $ssf. Ctrl-C stops both."
echo "Poll a scan until it reaches 100 (USB and SNMP on):"
echo "  q='USB=true&SystemBios=false&HTTP=false&SNMP=true&EnumPrinter=false&SLP=false&WSD=false'"
echo "  until curl -s \"http://localhost:8088/ProductDetection?\$q\" | tee /dev/stderr | grep -q '\"Progress\":100'; do sleep 1; done"
wait
