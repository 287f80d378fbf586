#!/bin/bash
# Builds aConverter.sln and runs the tests under Mono; prints "N passed, N failed".
set -e
cd "$(dirname "$0")/.."
dotnet build aConverter.sln -c Release -nologo -v q
out=tests/aConverter.Tests/bin/Release/net48
set +e
MONO_IOMAP=all mono "$(cat $out/xunit-runner.path)" $out/aConverter.Tests.dll -xml $out/results.xml
rc=$?
python3 - "$out/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print("%s passed, %s failed" % (a.get('passed'), a.get('failed')))
PY
exit $rc
