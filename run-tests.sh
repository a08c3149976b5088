#!/usr/bin/env bash
# Builds the solution and runs every test project under Mono (xunit.runner.console).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build SensorAcquisition.slnx -c Debug -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
dlls=$(grep -o 'tests/[^"]*\.csproj' SensorAcquisition.slnx | sed -E 's#([^/]*)\.csproj$#bin/Debug/\1.dll#')
# one runner process per test assembly: each loads the native stand-ins from its own folder
rc=0
: > /tmp/xunit-out.txt
for dll in $dlls; do
  xvfb-run -a mono "$runner" "$dll" -parallel none -noshadow 2>&1 | tee -a /tmp/xunit-out.txt || rc=1
done
awk '/Total:/ { for (i = 1; i <= NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Failed:" || $i == "Errors:") f += $(i+1) } }
     END { printf "Tests: %d passed, %d failed\n", t - f, f }' /tmp/xunit-out.txt
exit $rc
