#!/bin/sh
# The test command: builds the stand-in library, BCEngine and its tests, and runs them under Xvfb.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c -ldl
xvfb-run -a env LD_PRELOAD="$PWD/stubs/libkernel32.so" dotnet test tests
