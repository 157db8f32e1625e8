#!/usr/bin/env bash
# Builds the whole solution, then runs every test: the net10.0 tests with dotnet test, the net48 tests
# with xunit's console runner under Mono, inside Xvfb for the forms. Ends with one line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
results=TestResults
rm -rf "$results" && mkdir -p "$results"
dotnet build Mitevan.CredentialProvisioning.sln || exit 1
status=0
# One test project at a time: several servers, worker processes and displays at once overload a small machine.
export VSTEST_CONNECTION_TIMEOUT=600
dotnet test Mitevan.CredentialProvisioning.sln --no-build -m:1 --logger trx --results-directory "$results" || status=1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
for dll in tests/*/bin/Debug/net48/*Tests.dll; do
  xvfb-run -a mono "$runner" "$dll" -xml "$results/$(basename "$dll" .dll).net48.xml" || status=1
done
python3 - "$results" <<'PY'
import glob, sys, xml.etree.ElementTree as ET
passed = failed = 0
for f in glob.glob(sys.argv[1] + '/*.trx'):
    c = ET.parse(f).getroot().find('.//{*}Counters')
    passed += int(c.get('passed')); failed += int(c.get('failed')) + int(c.get('error', 0))
for f in glob.glob(sys.argv[1] + '/*.xml'):
    for a in ET.parse(f).getroot().iter('assembly'):
        passed += int(a.get('passed')); failed += int(a.get('failed')) + int(a.get('errors', 0))
print(f'{passed} passed, {failed} failed')
PY
exit $status
