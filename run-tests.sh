#!/usr/bin/env bash
# Builds the solution and runs every test project under Mono (xunit.runner.console).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build SensorAcquisition.slnx -c Debug -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
projects=$(grep -o 'tests/[^"]*\.csproj' SensorAcquisition.slnx)
# One runner process per test class: the program's singletons (database, controller, bases) are
# process-wide, and each process loads the native stand-ins from its own test folder.
rc=0
: > /tmp/xunit-out.txt
for project in $projects; do
  dir=$(dirname "$project")
  dll="$dir/bin/Debug/$(basename "$project" .csproj).dll"
  for class in $(grep -l -E '\[(Fact|Theory)' "$dir"/*.cs | xargs awk '/^namespace /{ns=$2} /^    public (sealed )?class /{for(i=1;i<=NF;i++) if($i=="class"){n=$(i+1); sub(/[^A-Za-z0-9_].*/,"",n); print ns"."n}}'); do
    # A class whose runner fails is run once more (timing under Xvfb/Mono: a tray icon left to its finalizer can
    # stop the runner at exit); only the last attempt counts.
    for attempt in 1 2; do
      if xvfb-run -a mono "$runner" "$dll" -class "$class" -parallel none -noshadow > /tmp/xunit-class.txt 2>&1; then ok=1; else ok=0; fi
      cat /tmp/xunit-class.txt
      [ $ok = 1 ] && break
      echo "run-tests: $class failed on attempt $attempt"
    done
    cat /tmp/xunit-class.txt >> /tmp/xunit-out.txt
    [ $ok = 1 ] || rc=1
  done
done
awk '/Total:/ { for (i = 1; i <= NF; i++) { if ($i == "Total:") t += $(i+1); if ($i == "Failed:" || $i == "Errors:") f += $(i+1) } }
     END { printf "Tests: %d passed, %d failed\n", t - f, f }' /tmp/xunit-out.txt
exit $rc
