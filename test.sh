#!/usr/bin/env bash
# Builds everything, starts the whole stack on free ports with a fresh database and a copy of the
# site, runs the tests against it over HTTP, stops it, and prints "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build HuellasConectadas.slnx -v q -nologo || exit 1
state=$(mktemp -d) && chmod 755 "$state"
cp -r src/Site "$state/site" && rm -rf "$state/site/obj" "$state/site/Multimedia/PetsData" "$state/site/Multimedia/UserData"
find "$state/site/Multimedia" -type f ! -name .gitkeep -delete
read -r port sqlport smtpport fcgiport < <(python3 -c '
import socket
ss = [socket.socket() for _ in range(4)]
for s in ss: s.bind(("127.0.0.1", 0))
print(*[s.getsockname()[1] for s in ss])')
sed -i "s/127.0.0.1,14330/127.0.0.1,$sqlport/; s/port=\"2525\"/port=\"$smtpport\"/" "$state/site/Web.config"
scripts/serve.sh "$state/site" "$state/run" "$port" "$sqlport" "$smtpport" "$fcgiport" > "$state/serve.log" 2>&1 &
serve=$!
for _ in $(seq 1 120); do
    curl -sf -o /dev/null "http://127.0.0.1:$port/Inicio.aspx" && break
    sleep 1
done
HC_URL="http://127.0.0.1:$port" HC_STATE="$state" dotnet test tests/Site.Tests --no-build -v q -nologo \
    --logger "console;verbosity=normal" > "$state/test.log" 2>&1
status=$?
kill "$serve"; wait "$serve" 2>/dev/null
grep -E "^\s+(Passed|Failed) |Error Message|Assert|Expected|Actual|at Site\.Tests" "$state/test.log" | head -200
passed=$(grep -cE "^\s+Passed " "$state/test.log")
failed=$(grep -cE "^\s+Failed " "$state/test.log")
echo "$passed passed, $failed failed"
[ "$status" -eq 0 ] && [ "$passed" -gt 0 ]
