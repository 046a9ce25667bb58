#!/usr/bin/env bash
# Runs the imaging core framework example (005) under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
exec mono examples/ImagingExample/bin/Release/net48/ImagingExample.exe "$@"
