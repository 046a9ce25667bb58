#!/usr/bin/env bash
# Builds the whole solution and runs the xunit tests under Mono. Last line: "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
dotnet build Program.sln -c Release -nologo -v quiet
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$(mktemp -d)"
results="$(mktemp)"
set +e
mono "$runner" tests/bin/Release/net48/Tests.dll -parallel none -noshadow -xml "$results" "$@"
code=$?
set -e
passed=$(grep -o '<assembly [^>]*' "$results" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*' || echo 0)
failed=$(grep -o '<assembly [^>]*' "$results" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*' || echo 0)
rm -rf "$results" "$MONO_REGISTRY_PATH"
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$code" -eq 0 ] && [ "${failed:-0}" -eq 0 ]
