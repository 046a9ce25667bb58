#!/usr/bin/env bash
# Starts one program or example: ./start.sh imaging|ssf|warranty|contact
set -euo pipefail
cd "$(dirname "$0")"
name="${1:-}"
[ -f "start/$name.sh" ] || { echo "usage: ./start.sh imaging|ssf|warranty|contact" >&2; exit 2; }
command -v mono >/dev/null 2>&1 || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete; }
dotnet build Program.sln -c Release -nologo -v quiet >/dev/null
export MONO_IOMAP=all
shift
exec bash "start/$name.sh" "$@"
