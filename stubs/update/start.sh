#!/bin/sh
# Starts the update manifest stand-in (server.py, serving manifest.json) in the background.
# Address for the add-in's UpdateManifestUrl setting: http://127.0.0.1:8472/manifest.json
# Stop it with: kill "$(cat "${TMPDIR:-/tmp}/tabweaver-update.pid")"
dir=$(cd "$(dirname "$0")" && pwd)
port=8472
log=${TMPDIR:-/tmp}/tabweaver-update.log
pidfile=${TMPDIR:-/tmp}/tabweaver-update.pid
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    echo "update stand-in already running (pid $(cat "$pidfile"))"
    exit 0
fi
nohup python3 "$dir/server.py" --port "$port" >"$log" 2>&1 &
echo $! >"$pidfile"
# Wait until it listens, so a caller can use it straight away.
i=0
while [ $i -lt 50 ]; do
    if python3 -c "import socket,sys; s=socket.socket(); s.settimeout(0.2); sys.exit(s.connect_ex(('127.0.0.1', $port)))" 2>/dev/null; then
        echo "update stand-in on http://127.0.0.1:$port/manifest.json (pid $(cat "$pidfile"), log $log)"
        exit 0
    fi
    i=$((i + 1))
    sleep 0.1
done
echo "update stand-in did not start; see $log" >&2
exit 1
