#!/usr/bin/env bash
# Starts the SynoRia stand-in server (stubs/SynoRiaServer) and SkyPath against it, under Xvfb
# when there is no display. Extra arguments go to the stand-in server (e.g. --seed-image demo:a.jpg).
set -eu
root="$(cd "$(dirname "$0")" && pwd)"
dotnet build "$root/src/SkyPath.csproj" -nologo -v q
dotnet build "$root/stubs/SynoRiaServer/SynoRiaServer.csproj" -nologo -v q
port="${SYNORIA_PORT:-8642}"
mono "$root/stubs/SynoRiaServer/bin/Debug/net48/SynoRiaServer.exe" --port "$port" \
  --users "$root/stubs/SynoRiaServer/users.txt" "$@" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
# The stand-in answers plain http; SSLEnabled False in the settings store (Mono's registry).
store="$HOME/.mono/registry/CurrentUser/software/synoria/skypath"
mkdir -p "$store"
[ -f "$store/values.xml" ] || echo '<values></values>' > "$store/values.xml"
grep -q 'name="SSLEnabled"' "$store/values.xml" ||
  sed -i 's#</values>#<value name="SSLEnabled" type="string">False</value></values>#' "$store/values.xml"
export http_proxy="http://127.0.0.1:$port" MONO_IOMAP=all PATH="$root/stubs/bin:$PATH"
if [ -n "${DISPLAY:-}" ]; then
  mono "$root/src/bin/Debug/net48/SkyPath.exe"
else
  xvfb-run -a -s "-screen 0 1280x1024x24" mono "$root/src/bin/Debug/net48/SkyPath.exe"
fi
