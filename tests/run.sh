#!/usr/bin/env bash
# Builds the program, the stand-in server and the tests, then runs the tests under Mono
# (under Xvfb when there is no display) with a temporary HOME for the settings store.
set -eu
cd "$(dirname "$0")/.."
dotnet build stubs/SynoRiaServer/SynoRiaServer.csproj -nologo -v q
dotnet build tests/SkyPath.Tests.csproj -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export HOME="$(mktemp -d)" MONO_IOMAP=all
results="$HOME/results.xml"
status=0
if [ -n "${DISPLAY:-}" ]; then
  mono "$runner" tests/bin/Debug/net48/SkyPath.Tests.dll -noshadow -noappdomain -xml "$results" "$@" || status=$?
else
  xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/bin/Debug/net48/SkyPath.Tests.dll -noshadow -noappdomain -xml "$results" "$@" || status=$?
fi
if [ -f "$results" ]; then
  total=$(grep -o 'total="[0-9]*"' "$results" | head -1 | tr -dc 0-9)
  failed=$(grep -o 'failed="[0-9]*"' "$results" | head -1 | tr -dc 0-9)
  skipped=$(grep -o 'skipped="[0-9]*"' "$results" | head -1 | tr -dc 0-9)
  echo "$((total - failed - skipped)) passed, $failed failed, $skipped skipped"
fi
exit $status
