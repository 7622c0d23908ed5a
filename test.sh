#!/usr/bin/env bash
# Installs, builds, starts the stand-in services, runs the xunit tests under Xvfb with the
# console runner, stops what it started and prints "N passed, N failed".
set -u
cd "$(dirname "$0")"
source stubs/servicios.sh

# The tests use their own central database and face enrolments.
export BASE_CENTRAL=biomarker_test
export STANDINS_DATA="$ROOT/run/standins-tests"
rm -rf "$STANDINS_DATA"

trap detener_servicios EXIT
instalar_paquetes || exit 1
compilar || exit 1
iniciar_servicios || exit 1
exportar_entorno

TESTS_DLL=tests/BiomarkerDesktop.Tests/bin/Release/net48/BiomarkerDesktop.Tests.dll
RUNNER=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
if [ ! -f "$TESTS_DLL" ]; then
  echo "No tests assembly ($TESTS_DLL)."
  echo "0 passed, 0 failed"
  exit 0
fi

xvfb-run -a mono "$RUNNER" "$TESTS_DLL" 2>&1 | tee run/xunit.log
status=${PIPESTATUS[0]}
summary=$(grep -Eo 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' run/xunit.log | tail -n 1)
if [ -z "$summary" ]; then
  echo "0 passed, 1 failed"
  echo "The test runner printed no summary (exit $status)." >&2
  exit 1
fi
read -r total errors failed skipped <<< "$(echo "$summary" | grep -Eo '[0-9]+' | tr '\n' ' ')"
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" -eq 0 ] && [ "$status" -eq 0 ]
