#!/usr/bin/env bash
# Builds the program and runs its tests under Mono: bash test.sh
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
if [ ${#need[@]} -gt 0 ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq "${need[@]}" >/dev/null
fi

# The program builds its paths with backslashes (Telbebex\CallMi).
export MONO_IOMAP=all
dotnet test CallMi.sln "$@"
