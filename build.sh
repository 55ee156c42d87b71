#!/usr/bin/env bash
# One entry point: `bash build.sh test` builds everything and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

case "${1:-test}" in
  test)
    bash stubs/native/build.sh
    dotnet build tests/beltavia.Tests.csproj -nologo -v q
    xvfb-run -a dotnet test tests/beltavia.Tests.csproj --no-build -nologo -v q | tee /tmp/beltavia-test.log || rc=$?
    # The closing line in plain form: "N passed, N failed".
    sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/Tests: \2 passed, \1 failed/p' /tmp/beltavia-test.log
    exit "${rc:-0}"
    ;;
  *)
    echo "usage: bash build.sh [test]" >&2; exit 2 ;;
esac
