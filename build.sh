#!/usr/bin/env bash
# One entry point: `bash build.sh test` builds everything and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

case "${1:-test}" in
  test)
    dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q
    dotnet build tests/beltavia.Tests.csproj -nologo -v q
    xvfb-run -a dotnet test tests/beltavia.Tests.csproj --no-build -nologo -v q
    ;;
  *)
    echo "usage: bash build.sh [test]" >&2; exit 2 ;;
esac
