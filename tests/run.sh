#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs the tests with xunit's console runner
# under Mono in Xvfb. The last line it prints is "N passed, N failed".
set -u
cd "$(dirname "$0")/.."
if ! dotnet build tests/CombineFirmwareUpdate.Tests -nologo -v q; then
    echo "0 passed, 1 failed"
    exit 1
fi
# The program's user settings and the results go to a folder of this run, removed at the end;
# only the runner's own lines (indented) are shown, not what the program prints.
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
bin=tests/CombineFirmwareUpdate.Tests/bin/Debug/net48
MONO_IOMAP=all XDG_DATA_HOME="$work" xvfb-run -a mono "$bin/xunit.console.exe" \
    "$bin/CombineFirmwareUpdate.Tests.dll" -noappdomain -xml "$work/results.xml" | grep -E "^( |===|xUnit)"
passed=$(grep -o '<assembly [^>]*' "$work/results.xml" 2>/dev/null | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
failed=$(grep -o '<assembly [^>]*' "$work/results.xml" 2>/dev/null | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
passed=${passed:-0}
failed=${failed:-1}
echo "$passed passed, $failed failed"
[ "$failed" = 0 ] && [ "$passed" -gt 0 ]
