#!/usr/bin/env bash
# Builds MBox and starts it with the MBox sensor stand-in answering on /dev/ttyUSB9 (root is needed for /dev).
# Usage: ./start.sh [temperature °C] [pressure Pa] [humidity %] [firmware]   (defaults: 21.5 101325 45 2.15)
# Without a display (no $DISPLAY) the program runs under xvfb-run.
set -e
cd "$(dirname "$0")"
dotnet build src/MBox.csproj -nologo -v q
dotnet build stubs/MBoxSensor/MBoxSensor.csproj -nologo -v q
out=$PWD/src/bin/Debug/net48
gcc -shared -fPIC -o "$out/ptyshim.so" stubs/ptyshim.c -ldl
socat pty,raw,echo=0,link=/dev/ttyUSB9 \
    EXEC:"mono $PWD/stubs/MBoxSensor/bin/Debug/net48/MBoxSensor.exe ${1:-21.5} ${2:-101325} ${3:-45} ${4:-2.15}" &
sensor=$!
trap 'kill $sensor 2>/dev/null' EXIT
sleep 1
program=(env MONO_IOMAP=all LD_PRELOAD="$out/ptyshim.so" mono "$out/MBox.exe")
if [ -z "$DISPLAY" ]; then xvfb-run -a "${program[@]}"; else "${program[@]}"; fi
