#!/usr/bin/env bash
# Builds the native stand-in library (kernel32, version, QAC, QPH, QTS) with the machine's gcc.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -Wextra -o bin/libnativestub.so common.c win32.c qac.c qph.c qts.c -lpthread
