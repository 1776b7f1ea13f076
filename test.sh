#!/bin/bash
# Builds src/ and tests/, then runs the tests under Mono (WPF does not run on Linux).
set -e
cd "$(dirname "$0")"
dotnet build tests/M2Hub.Tests/M2Hub.Tests.csproj
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
cd tests/M2Hub.Tests/bin/Debug/net48
MONO_IOMAP=all mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" M2Hub.Tests.dll
