#!/usr/bin/env bash
# Stand-in for the ASCOM Platform and MBox driver installers' registry entries: writes into Mono's
# registry ($MONO_REGISTRY_PATH, else /etc/mono/registry; root needed there) the keys that
# Form1.MBoxAscomDriverPresent reads: ASCOM Platform 6.5 (DriverHelper, Version=6) and the MBox
# ObservingConditions driver. With them Setup offers the ASCOM data source.
set -e
ascom="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/ascom"
key() {
    local path="$ascom/$1"
    shift
    mkdir -p "$path"
    { echo "<values>"; printf '  <value name="%s" type="string">%s</value>\n' "$@"; echo "</values>"; } > "$path/values.xml"
}
key platform Name Platform Description "ASCOM Platform, DriverHelper, Version=6.0.0.0" CurrentDotNetPlatformVersion 6.5.1.3234
key "observingconditions drivers/ascom.mbox.observingconditions" "" "MBox ObservingConditions"
echo "ASCOM registry keys written under $ascom"
