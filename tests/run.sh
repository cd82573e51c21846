#!/usr/bin/env bash
# Builds the tests, starts the services on a fresh database and runs the tests under Mono with
# xunit's console runner; ends with the line "N passed, N failed" and fails on any failed test.
set -e
cd "$(dirname "$0")/.."
RESET_DB=1 ./start.sh
dotnet build tests -c Release -v q -nologo
packages=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Release/net48/SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests.dll -appdomains required -parallel none "$@" | tee /tmp/xunit.out
summary=$(grep -E "Total: [0-9]+" /tmp/xunit.out | tail -1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
bad=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+), Failed: ([0-9]+).*/\1+\2/')
failed=$(( ${bad:-1} ))
echo "$(( ${total:-0} - failed )) passed, $failed failed"
[ -n "$summary" ] && [ "$failed" -eq 0 ]
