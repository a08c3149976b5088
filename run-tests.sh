#!/usr/bin/env bash
# Builds the solution and runs every test project under Mono (xunit.runner.console).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build SensorAcquisition.slnx -c Debug -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
dlls=$(grep -o 'tests/[^"]*\.csproj' SensorAcquisition.slnx | sed -E 's#([^/]*)\.csproj$#bin/Debug/\1.dll#')
set +e
xvfb-run -a mono "$runner" $dlls -parallel none -noshadow | tee /tmp/xunit-out.txt
rc=${PIPESTATUS[0]}
set -e
awk '/Total:/ { for (i = 1; i <= NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Failed:" || $i == "Errors:") f += $(i+1) } }
     END { printf "Tests: %d passed, %d failed\n", t - f, f }' /tmp/xunit-out.txt
exit $rc
