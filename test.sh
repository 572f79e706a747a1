#!/bin/sh
# Builds everything and runs the tests under Mono, one at a time.
set -e
cd "$(dirname "$0")"
dotnet build SuzhouBus.slnx -nologo -v q -clp:ErrorsOnly
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/SuzhouBus.Tests/bin/Debug/net48/SuzhouBus.Tests.dll -parallel none -noshadow
