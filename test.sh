#!/usr/bin/env bash
# Builds the program and runs its tests under Mono: bash test.sh
set -euo pipefail
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v socat >/dev/null || need+=(socat)
command -v gcc >/dev/null || need+=(gcc libc6-dev)
if [ ${#need[@]} -gt 0 ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build CallMi.sln
# The 3G modem stand-in: lets Mono's SerialPort set DTR and RTS on a pseudo-terminal.
gcc -shared -fPIC -O2 -o tests/bin/libptyctl.so stubs/modem/ptyctl.c -ldl

# The program builds its paths with backslashes (Telbebex\CallMi).
export MONO_IOMAP=all
LD_PRELOAD="$PWD/tests/bin/libptyctl.so" dotnet test CallMi.sln --no-build "$@"
