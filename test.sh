#!/usr/bin/env bash
# Builds everything (Acs.sln), starts the stand-ins the tests use, runs the xunit tests on Mono.
# Prints the runner's summary as a last line "N passed, N failed"; exits non-zero on any failure.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Acs.sln -c Release -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }
dotnet build stubs/SqlServer -c Release -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }
# the SQL Server stand-in on 127.0.0.1:14330 (SQLPORT to change it) with the product's schema (tests/App.config points "SQL" at it)
sqlport=${SQLPORT:-14330}
sqllog=$(mktemp)
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll $sqlport 001_AcsBS/src/AcsBS/SQL/Build > "$sqllog" 2>&1 &
sqlpid=$!
trap 'kill $sqlpid 2>/dev/null' EXIT
for i in $(seq 1 100); do grep -q "listening on" "$sqllog" && break; sleep 0.2; done
grep -q "listening on" "$sqllog" || { cat "$sqllog"; echo "0 passed, 1 failed"; exit 1; }
# the runner sits beside tests.dll and runs without an app domain, so the base directory is the site-like tests/bin/Release/
# (ACS_OBJ, if set, is where Directory.Build.props put bin/; arguments go to the runner, e.g. -class Tests.BaseLibsTests)
bin=${ACS_OBJ:+$ACS_OBJ/bin/tests/Release}; bin=${bin:-tests/bin/Release}
cp ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/* "$bin/"
sed "s/127.0.0.1,14330/127.0.0.1,$sqlport/" "$bin/tests.dll.config" > "$bin/xunit.console.exe.config"
mkdir -p "$bin/Log" "$bin/ProjectData/EmpPhoto"
out=$(mktemp)
# the product's own worker threads (card-event and face-callback loops) are not background threads and keep Mono
# alive after the run: once the runner has printed its summary, it is given a few seconds and then ended
# the product keeps dozens of loops on pool threads and waits on Task.Run(...).Result for each query (NorleVo.TDataBase);
# from Mono's default pool of one thread per CPU it starves for ~25 s after start-up, longer than the tests' waits
(cd "$bin" && MONO_THREADS_PER_CPU=50 exec mono xunit.console.exe tests.dll -noshadow -noappdomain -parallel none "$@") > "$out" 2>&1 &
runner=$!
tail -f --pid=$runner "$out" &
for i in $(seq 1 3600); do
  kill -0 $runner 2>/dev/null || break
  grep -qE "^ +tests +Total: " "$out" && { sleep 3; kill $runner 2>/dev/null; break; }
  sleep 0.5
done
kill $runner 2>/dev/null; wait $runner 2>/dev/null; sleep 0.2
line=$(grep -E "Total: [0-9]+" "$out" | tail -1)
total=$(echo "$line" | sed -nE 's/.*Total: ([0-9]+).*/\1/p'); failed=$(echo "$line" | sed -nE 's/.*Failed: ([0-9]+).*/\1/p')
errors=$(echo "$line" | sed -nE 's/.*Errors: ([0-9]+).*/\1/p'); skipped=$(echo "$line" | sed -nE 's/.*Skipped: ([0-9]+).*/\1/p')
total=${total:-0}; failed=$(( ${failed:-1} + ${errors:-0} )); skipped=${skipped:-0}
[ "$total" -gt 0 ] || failed=1
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$failed" -eq 0 ]
