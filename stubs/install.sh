#!/usr/bin/env bash
# Stand-in for the installer that sets up a machine for error reporting, under Mono.
#   bash stubs/install.sh PORT
# Writes settings.json where the library reads it under Mono (CommonApplicationData is /usr/share;
# with MONO_IOMAP=all the backslashes of its sub-path are folders), pointing the web pipeline
# config at the stub server on 127.0.0.1:PORT, and registers stubs/dump-generator as the
# DumpGeneratorPath value in Mono's file-backed registry (HKLM, key names lower-cased).
set -euo pipefail
port=${1:?usage: install.sh PORT}
stubs=$(cd "$(dirname "$0")" && pwd)

settings_dir="/usr/share/National Instruments/UDC"
mkdir -p "$settings_dir"
cat > "$settings_dir/settings.json" <<JSON
{
  "UDCCommon": { "UID": "example-user" },
  "EVRABEX": { "WebPipelineConfiguration": "http://127.0.0.1:$port/routing/api/CEIP-3.json" }
}
JSON

key_dir="/etc/mono/registry/LocalMachine/software/national instruments/common/services/evrabexcommon"
mkdir -p "$key_dir"
cat > "$key_dir/values.xml" <<XML
<values>
<value name="DumpGeneratorPath"
type="string">$stubs/dump-generator</value>
</values>
XML
echo "settings: $settings_dir/settings.json"
echo "registry: $key_dir/values.xml"
