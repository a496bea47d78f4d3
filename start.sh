#!/usr/bin/env bash
# Builds the page and serves it on http://127.0.0.1:8080/WebForm1.aspx, with stubs/api.py standing
# in for the remote API; Ctrl-C or a kill stops all three.
cd "$(dirname "$0")" || exit 1
dotnet build src || exit 1
python3 stubs/api.py & pids=$!
http_proxy=http://127.0.0.1:8081 fastcgi-mono-server4 /socket=tcp:127.0.0.1:9000 /applications=/:"$PWD/src" & pids="$pids $!"
nginx -p "$PWD/" -c nginx.conf -e nginx.log & pids="$pids $!"
trap 'kill $pids; wait' EXIT
trap exit INT TERM
wait
