#!/usr/bin/env bash
# Runs the command given with the data server stand-in (json-server on db.json and public/)
# listening on port 3000, then stops the server and exits with the command's exit code.
# With --delay MS first, the server answers its data routes as late as a distant server would.
here="$(cd "$(dirname "$0")" && pwd)"
delay=0
if [ "$1" = --delay ]; then delay=$2; shift 2; fi
(cd "$here" && exec node_modules/.bin/json-server db.json --static public --port 3000 --delay "$delay" --quiet) </dev/null >/dev/null 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 100); do
    (echo >/dev/tcp/localhost/3000) 2>/dev/null && break
    sleep 0.1
done
"$@"
