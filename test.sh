#!/usr/bin/env bash
# Builds everything and runs all tests under Xvfb; the last line is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
bash build.sh || exit 1
export MONO_IOMAP=all MONO_REGISTRY_PATH="$PWD/stubs/native/bin/registry"
# The tests' saved settings go to a fresh folder, not the user's.
export XDG_DATA_HOME=$(mktemp -d)
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
xvfb-run -a mono "$runner" tests/bin/Debug/net48/ArcMapNav.Tests.dll -noshadow -parallel none | tee "$log"
status=${PIPESTATUS[0]}
summary=$(grep -E ' Total: [0-9]+' "$log" | tail -1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
rm -f "$log"
# A runner that died before its summary counts as one failure.
[ -z "$summary" ] && errors=1
echo "$((${total:-0} - ${failed:-0} - ${skipped:-0})) passed, $((${failed:-0} + ${errors:-0})) failed"
[ "$status" -eq 0 ] && [ -n "$summary" ]
