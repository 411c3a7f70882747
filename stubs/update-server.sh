#!/usr/bin/env bash
# Stand-in for the MBox update server: serves version.txt, changelog.txt and
# MBoxSetup.exe on http://localhost:8765/ for MBox's update check.
# Usage: stubs/update-server.sh [version]   (default 2.16.0.0)
set -e
cd "$(dirname "${BASH_SOURCE[0]}")/.."
version="${1:-2.16.0.0}"
served=/tmp/mbox-update-server
rm -rf "$served"
mkdir -p "$served"
dotnet build stubs/Setup/MBoxSetup.csproj -c Release -o "$served" -p:Version="$version"
cp stubs/UpdateServer/changelog.txt "$served/"
printf 'MBoxVersion=%s\n' "$version" > "$served/version.txt"
exec python3 -m http.server --bind 127.0.0.1 8765 --directory "$served"
