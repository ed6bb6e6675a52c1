#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Keysight.BenchVue.Tests.csproj -c Release -v q -nologo
export MONO_IOMAP=all
mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Release/net48/Keysight.BenchVue.Tests.dll -noappdomain -parallel none
