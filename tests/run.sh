#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono with the modem-line stand-in
# preloaded. The tests open real windows, so DISPLAY must name an X server (Xvfb will do).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q
LD_PRELOAD="$PWD/../src/bin/Debug/net48/modemlines.so" mono \
  "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  bin/Debug/net48/PLoader.Tests.dll -parallel none
