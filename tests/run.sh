#!/usr/bin/env bash
# Builds the solution and runs every test under Mono with a virtual X display.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build AllalioBf.slnx -c Debug -v:q -clp:NoSummary
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -n 1)
results=$(mktemp)
export MONO_IOMAP=all
status=0
# The tests run in the runner's own domain (-noappdomain): unloading a domain of their own at the end was seen busy for
# minutes on the programs' threads, before the results were written. -verbose names each test as it starts and ends.
xvfb-run -a mono "$runner" bin/AllalioBf.Tests/AllalioBf.Tests.dll -parallel none -noshadow -noappdomain -verbose -xml "$results" &
runner_pid=$!
# Once the results are written, Mono's shutdown finalizes the objects of every program's domain (minutes): the results
# decide, and the runner is ended when they are complete.
while kill -0 "$runner_pid" 2>/dev/null && ! grep -q '</assemblies>' "$results"; do sleep 2; done
if grep -q '</assemblies>' "$results"; then
  sleep 2
  pkill -TERM -P "$runner_pid" -x mono || true
  wait "$runner_pid" || true
  grep -q 'failed="0"[^>]*errors="0"' "$results" || status=1
else
  wait "$runner_pid" || status=$?
fi
passed=$(grep -o 'passed="[0-9]*"' "$results" | head -n 1 | grep -o '[0-9]*' || echo 0)
failed=$(grep -o 'failed="[0-9]*"' "$results" | head -n 1 | grep -o '[0-9]*' || echo 0)
echo "${passed:-0} passed, ${failed:-0} failed"
rm -f "$results"
exit $status
