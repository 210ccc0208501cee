#!/usr/bin/env bash
# Miasto Muzyki on this machine: "bash run.sh" builds and starts the program, "bash run.sh test"
# builds it and runs the tests. The station server stand-in (stubs/server) is started when it is not
# up and answers for www.dalleren.example through http_proxy; device paths such as
# \Application Data\... work through MONO_IOMAP. The tests always run under Xvfb (480x640); the
# program does so when there is no $DISPLAY, with openbox to hand the focus between its windows.
set -e
cd "$(dirname "$0")"
port=${MM_SERVER_PORT:-8780}
# Built before http_proxy is set, so that NuGet's restore does not go through the stand-in.
dotnet build "$([ "$1" = test ] && echo tests || echo src)" -nologo -v q
export MONO_IOMAP=all http_proxy=http://127.0.0.1:$port
up() { (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; }
if ! up; then
    python3 stubs/server/server.py $port </dev/null >/tmp/mm_server.log 2>&1 &
    server=$!
    for i in $(seq 50); do up && break; sleep 0.1; done
fi
xvfb=(xvfb-run -a -s "-screen 0 480x640x24")
if [ "$1" = test ]; then
    rc=0
    "${xvfb[@]}" dotnet test tests --no-build || rc=$?
    [ -z "$server" ] || kill $server
    exit $rc
fi
# The installer's part: its files wait in \Temp\mm_tmp until the first run copies them.
[ -d "/Application Data/Miasto Muzyki/images" ] || { mkdir -p /Temp; rm -rf /Temp/mm_tmp; cp -r src/mm_tmp /Temp/mm_tmp; }
[ -n "$DISPLAY" ] || x=("${xvfb[@]}" sh -c 'openbox & exec "$@"' mm)
exec "${x[@]}" mono src/bin/Debug/net48/MM.exe
