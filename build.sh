#!/usr/bin/env bash
# One entry point: `bash build.sh test` builds everything and runs the tests;
# `bash build.sh example` builds and runs the example against the stand-ins.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

case "${1:-test}" in
  test)
    bash stubs/native/build.sh
    dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
    dotnet build tests/beltavia.Tests.csproj -nologo -v q
    xvfb-run -a dotnet test tests/beltavia.Tests.csproj --no-build -nologo -v q | tee /tmp/beltavia-test.log || rc=$?
    # The closing line in plain form: "N passed, N failed".
    sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/Tests: \2 passed, \1 failed/p' /tmp/beltavia-test.log
    exit "${rc:-0}"
    ;;
  example)
    bash stubs/native/build.sh
    dotnet build example/Example.csproj -nologo -v q
    dotnet build stubs/CrmServer/CrmServer.csproj -nologo -v q
    dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
    # %windir%: the sample beltavia.config and the engines' sample ini/CSV files (no licence file).
    export windir; windir=$(mktemp -d)
    cp src/beltavia.config stubs/native/data/* "$windir"
    pids=()
    trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "$windir"' EXIT
    port=$(sed -n 's|.*MSCRMServices="http://127.0.0.1:\([0-9]*\)/".*|\1|p' src/beltavia.config)
    mono stubs/CrmServer/bin/Debug/net48/CrmServer.exe "$port" > "$windir/crm.log" & pids+=($!)
    sqlport=$(sed -n 's|.*Server="127.0.0.1,\([0-9]*\)".*|\1|p' src/beltavia.config)
    mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "$sqlport" > "$windir/sql.log" & pids+=($!)
    for i in $(seq 100); do grep -q listening "$windir/crm.log" && grep -q listening "$windir/sql.log" && break; sleep 0.2; done
    (cd "$windir" && mono "$OLDPWD/example/bin/Debug/net48/Example.exe")
    ;;
  *)
    echo "usage: bash build.sh [test|example]" >&2; exit 2 ;;
esac
