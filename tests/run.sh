#!/usr/bin/env bash
# Builds the solution and runs every test under Mono with a virtual X display.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build AllalioBf.slnx -c Debug -v:q -clp:NoSummary
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -n 1)
export MONO_IOMAP=all
xvfb-run -a mono "$runner" bin/AllalioBf.Tests/AllalioBf.Tests.dll -parallel none -noshadow
