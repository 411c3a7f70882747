#!/usr/bin/env bash
# Builds the program and its tests and runs them with xunit's console runner under Mono (and Xvfb when there is no display).
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/MBox.Tests/MBox.Tests.csproj -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
# The serial-port test opens a pty (see stubs/ptyshim.c); the ASCOM test writes its registry keys into a folder of its own
bin=$PWD/tests/MBox.Tests/bin
gcc -shared -fPIC -o "$bin/ptyshim.so" stubs/ptyshim.c -ldl
rm -rf "$bin/registry"
run=(env LD_PRELOAD="$bin/ptyshim.so" MONO_REGISTRY_PATH="$bin/registry" mono "$runner" "$bin/Debug/net48/MBox.Tests.dll" -noappdomain)
[ -n "$DISPLAY" ] || run=(xvfb-run -a "${run[@]}")
status=0
"${run[@]}" | tee /tmp/mbox-tests.log || status=$?
summary=$(grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*" /tmp/mbox-tests.log | tail -1 | tr -dc '0-9 ')
read -r total errors failed <<< "$summary"
echo "$((total - errors - failed)) passed, $((errors + failed)) failed"
exit $status
