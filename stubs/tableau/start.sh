#!/usr/bin/env bash
# Starts the Tableau Cloud stand-in (server.py, not Tableau) for one pod host: maps the host to
# 127.0.0.1 in /etc/hosts, makes a local CA and a server certificate for the host (kept in .run/,
# not committed), trusts the CA system-wide with update-ca-certificates (its mono-keystore hook
# syncs Mono's store too), and serves https on port 443 in the background.
# Needs root. Run again to restart; stop it with: kill "$(cat stubs/tableau/.run/server.pid)"
set -euo pipefail
cd "$(dirname "$0")"
HOST=10ax.online.tableau.com
RUN="$PWD/.run"
PORT=443
mkdir -p "$RUN"

if [ -f "$RUN/server.pid" ]; then
    pid="$(cat "$RUN/server.pid")"
    if kill -0 "$pid" 2>/dev/null; then kill "$pid"; fi
    rm -f "$RUN/server.pid"
    while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
fi

grep -qE "^127\.0\.0\.1[[:space:]]+$HOST([[:space:]]|$)" /etc/hosts || echo "127.0.0.1 $HOST" >> /etc/hosts

if [ ! -f "$RUN/ca.crt" ]; then
    # Each CA gets a subject of its own: Mono's store files a CA under its subject hash, so a new CA
    # with the subject of an earlier one would not replace it there.
    openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=TabWeaver Tableau stand-in CA $(date +%s%N)" \
        -keyout "$RUN/ca.key" -out "$RUN/ca.crt" 2>/dev/null
fi
if [ ! -f "$RUN/server.crt" ] || ! openssl x509 -in "$RUN/server.crt" -noout -ext subjectAltName 2>/dev/null | grep -q "DNS:$HOST"; then
    openssl req -newkey rsa:2048 -nodes -subj "/CN=$HOST" -keyout "$RUN/server.key" -out "$RUN/server.csr" 2>/dev/null
    printf "subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\n" "$HOST" > "$RUN/server.ext"
    openssl x509 -req -in "$RUN/server.csr" -CA "$RUN/ca.crt" -CAkey "$RUN/ca.key" -CAcreateserial \
        -days 825 -extfile "$RUN/server.ext" -out "$RUN/server.crt" 2>/dev/null
fi
TRUSTED=/usr/local/share/ca-certificates/tabweaver-tableau-stand-in.crt
if ! cmp -s "$RUN/ca.crt" "$TRUSTED"; then
    cp "$RUN/ca.crt" "$TRUSTED"
    update-ca-certificates >/dev/null 2>&1
fi

nohup python3 server.py --cert "$RUN/server.crt" --key "$RUN/server.key" --port "$PORT" >> "$RUN/server.log" 2>&1 &
echo $! > "$RUN/server.pid"

for _ in $(seq 50); do
    if python3 -c "import ssl,socket,sys; ssl.create_default_context().wrap_socket(socket.create_connection(('$HOST',$PORT),1),server_hostname='$HOST').close()" 2>/dev/null; then
        echo "Tableau stand-in: https://$HOST (pid $(cat "$RUN/server.pid"), log $RUN/server.log)"
        exit 0
    fi
    sleep 0.2
done
echo "Tableau stand-in did not start; see $RUN/server.log" >&2
exit 1
