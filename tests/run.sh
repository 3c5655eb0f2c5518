#!/usr/bin/env bash
# Builds the program, the stand-in server and the tests, then runs each test in a Mono process of
# its own (the program's services are process-wide singletons, and one program's UI thread is to
# be the only one pumping X events), each with a new HOME for the settings store, under one Xvfb
# when there is no display (-noreset: it stays up between the processes). A test still running
# after TEST_TIMEOUT seconds (300) is stopped and fails. Arguments: extended regular expressions;
# only the tests whose Class.Method matches one run.
set -eu
cd "$(dirname "$0")/.."
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" bash "$0" "$@"
fi
dotnet build stubs/SynoRiaServer/SynoRiaServer.csproj -nologo -v q
dotnet build tests/SkyPath.Tests.csproj -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
homes="$(mktemp -d)"
passed=0 failed=()
for file in tests/*Tests.cs; do
  for method in $(grep -A1 '\[Fact' "$file" | grep -o 'void [A-Za-z0-9_]*' | cut -c6-); do
    name="$(basename "$file" .cs).$method"
    [ $# -eq 0 ] || printf '%s\n' "$name" | grep -qE -- "$(IFS='|'; echo "$*")" || continue
    export HOME="$homes/$name"
    mkdir -p "$HOME"
    status=0
    # timeout leads a process group of its own: what the test started and left is stopped with it.
    timeout -k 10 "${TEST_TIMEOUT:-300}" mono "$runner" tests/bin/Debug/net48/SkyPath.Tests.dll -noshadow -noappdomain \
      -nologo -method "SkyPath.Tests.$name" -xml "$HOME/results.xml" &
    wait $! || status=$?
    kill -KILL -- -$! 2>/dev/null || true
    if [ $status -eq 0 ] && grep -q 'total="1" passed="1"' "$HOME/results.xml"; then
      passed=$((passed + 1))
    else
      [ $status -ne 124 ] && [ $status -ne 137 ] || echo "$name: stopped after ${TEST_TIMEOUT:-300} s"
      failed+=("$name (exit $status)")
    fi
  done
done
[ ${#failed[@]} -eq 0 ] || printf 'failed: %s\n' "${failed[@]}"
echo "$passed passed, ${#failed[@]} failed"
[ ${#failed[@]} -eq 0 ] && [ $passed -gt 0 ]
