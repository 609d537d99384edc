#!/usr/bin/env bash
# Sets up this machine to run the kiosk against its stand-ins, and starts them: Debian packages,
# a local CA and server certificate (trusted by the system and by Mono), www.service.example in
# /etc/hosts, CUPS with a cups-pdf queue named PDF, the vendor server stand-in (ports 80 and 443,
# Flexbox stand-in on FLEXBOX_PORT) and Xvfb :99 when there is no display. Idempotent: what is
# already there or already answering is left alone. Run as root. Logs go to /tmp/vendor-server/.
set -euo pipefail

STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
STATE="${KIOSK_STUBS_STATE:-/var/lib/kiosk-stubs}"
export VENDOR_LOG_DIR="${VENDOR_LOG_DIR:-/tmp/vendor-server}"
export FLEXBOX_PORT="${FLEXBOX_PORT:-4001}"
# Run-time data lives outside the repository: release files served to the updater, the mail
# outbox, and the key locker jobs (a copy of VendorServer/data/keybox-queue.json, made when missing).
export RELEASE_DIR="${RELEASE_DIR:-$VENDOR_LOG_DIR/release}"
export MAIL_OUTBOX="${MAIL_OUTBOX:-$VENDOR_LOG_DIR/outbox}"
export KEYBOX_QUEUE_FILE="${KEYBOX_QUEUE_FILE:-$VENDOR_LOG_DIR/keybox-queue.json}"
SERVER_HOST="www.service.example"

say() { echo "setup: $*"; }

mkdir -p "$STATE" "$VENDOR_LOG_DIR" "$RELEASE_DIR" "$MAIL_OUTBOX"

# One set-up at a time: runs started together wait here for each other. The services started
# below do not inherit the lock (9>&-).
exec 9> "$VENDOR_LOG_DIR/setup.lock"
flock 9

# --- Debian packages -------------------------------------------------------------------------
packages=(mono-complete xvfb libgdiplus cups printer-driver-cups-pdf poppler-utils ca-certificates-mono openssl curl)
missing=()
for p in "${packages[@]}"; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "install ok installed" || missing+=("$p")
done
if [ ${#missing[@]} -gt 0 ]; then
    say "installing ${missing[*]}"
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -q
    apt-get install -y -q --no-install-recommends "${missing[@]}"
fi

# --- Certificates ----------------------------------------------------------------------------
if [ ! -s "$STATE/ca.crt" ] || [ ! -s "$STATE/ca.key" ]; then
    say "making the local CA"
    openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 \
        -keyout "$STATE/ca.key" -out "$STATE/ca.crt" -subj "/CN=Kiosk Stubs Local CA" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
    rm -f "$STATE/server.crt"
fi
if [ ! -s "$STATE/server.crt" ] || [ ! -s "$STATE/server.key" ] \
    || ! openssl verify -CAfile "$STATE/ca.crt" "$STATE/server.crt" >/dev/null 2>&1; then
    say "making the server certificate"
    cat > "$STATE/server.ext" <<EOF
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,keyEncipherment
extendedKeyUsage=serverAuth
subjectAltName=DNS:localhost,DNS:$SERVER_HOST,IP:127.0.0.1,IP:::1
EOF
    openssl req -new -newkey rsa:2048 -nodes -keyout "$STATE/server.key" -out "$STATE/server.csr" -subj "/CN=localhost" 2>/dev/null
    openssl x509 -req -sha256 -days 825 -in "$STATE/server.csr" -CA "$STATE/ca.crt" -CAkey "$STATE/ca.key" \
        -CAcreateserial -out "$STATE/server.crt" -extfile "$STATE/server.ext" 2>/dev/null
    chmod 600 "$STATE/server.key" "$STATE/ca.key"
fi

# Trusted by the system store (curl, dotnet) and, through cert-sync, by Mono's store.
TRUSTED=/usr/local/share/ca-certificates/kiosk-stubs-ca.crt
fingerprint="$(openssl x509 -noout -fingerprint -sha256 -in "$STATE/ca.crt")"
if ! cmp -s "$STATE/ca.crt" "$TRUSTED"; then
    say "trusting the local CA"
    cp "$STATE/ca.crt" "$TRUSTED"
    update-ca-certificates > /dev/null 2>&1
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi

# --- Host name of the REST API ---------------------------------------------------------------
if ! grep -Eq "^[[:space:]]*127\.0\.0\.1[[:space:]].*\b$SERVER_HOST\b" /etc/hosts; then
    say "mapping $SERVER_HOST to 127.0.0.1"
    echo "127.0.0.1 $SERVER_HOST" >> /etc/hosts
fi

# --- CUPS with the cups-pdf queue PDF --------------------------------------------------------
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
    say "starting cupsd"
    cupsd < /dev/null > /dev/null 2>&1 9>&-
    for _ in $(seq 1 50); do
        lpstat -r 2>/dev/null | grep -q "is running" && break
        sleep 0.2
    done
    lpstat -r | grep -q "is running" || { say "cupsd did not start"; exit 1; }
fi
if ! lpstat -v PDF >/dev/null 2>&1; then
    say "adding the printer queue PDF"
    model="$(lpinfo -m 2>/dev/null | awk '/CUPS-PDF_opt/ { print $1; exit }')"
    if [ -n "$model" ]; then
        lpadmin -p PDF -E -v cups-pdf:/ -m "$model"
    else
        lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
    fi
fi
cupsenable PDF
cupsaccept PDF

# --- Vendor server and Flexbox stand-in ------------------------------------------------------
server_answers() {
    curl -sf -o /dev/null --max-time 3 --cacert "$STATE/ca.crt" "https://$SERVER_HOST/touch/testConnection.asp" \
        && curl -sf -o /dev/null --max-time 3 "http://localhost/touch/testConnection.asp" \
        && (exec 3<>"/dev/tcp/127.0.0.1/$FLEXBOX_PORT") 2>/dev/null
}
if ! server_answers; then
    if [ -f "$VENDOR_LOG_DIR/server.pid" ] && kill -0 "$(cat "$VENDOR_LOG_DIR/server.pid")" 2>/dev/null; then
        say "the vendor server (pid $(cat "$VENDOR_LOG_DIR/server.pid")) runs but does not answer; stopping it"
        old_pid="$(cat "$VENDOR_LOG_DIR/server.pid")"
        kill "$old_pid" || true
        for _ in $(seq 1 50); do
            kill -0 "$old_pid" 2>/dev/null || break
            sleep 0.2
        done
    fi
    say "building the vendor server"
    dotnet build -c Release -nologo -v q -nodeReuse:false -p:UseSharedCompilation=false \
        "$STUBS/VendorServer/VendorServer.csproj" > "$VENDOR_LOG_DIR/server-build.log" 2>&1 9>&- \
        || { cat "$VENDOR_LOG_DIR/server-build.log"; exit 1; }
    [ -f "$KEYBOX_QUEUE_FILE" ] || cp "$STUBS/VendorServer/data/keybox-queue.json" "$KEYBOX_QUEUE_FILE"
    say "starting the vendor server"
    # exec: the recorded pid is the server's, and no shell is left holding the caller's output.
    (cd "$STUBS/VendorServer" && exec setsid nohup dotnet bin/Release/net10.0/VendorServer.dll) \
        > "$VENDOR_LOG_DIR/server.log" 2>&1 < /dev/null 9>&- &
    echo $! > "$VENDOR_LOG_DIR/server.pid"
    for _ in $(seq 1 120); do
        server_answers && break
        kill -0 "$(cat "$VENDOR_LOG_DIR/server.pid")" 2>/dev/null || break
        sleep 0.5
    done
    server_answers || { say "the vendor server does not answer"; cat "$VENDOR_LOG_DIR/server.log"; exit 1; }
fi

# Mono's own certificate store must trust the CA too (checked once per CA, with a real request).
mono_trusts() {
    csharp -e 'print(new System.Net.WebClient().DownloadString("https://'"$SERVER_HOST"'/touch/testConnection.asp"))' 2>/dev/null | grep -q OK
}
if [ "$(cat "$STATE/mono-trusted" 2>/dev/null)" != "$fingerprint" ]; then
    if ! mono_trusts; then
        cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
        mono_trusts || { say "Mono does not trust the local CA"; exit 1; }
    fi
    echo "$fingerprint" > "$STATE/mono-trusted"
fi

# --- Display ---------------------------------------------------------------------------------
xvfb_runs() {
    [ -S /tmp/.X11-unix/X99 ] && [ -f /tmp/.X99-lock ] && kill -0 "$(tr -d ' ' < /tmp/.X99-lock)" 2>/dev/null
}
if [ -z "${DISPLAY:-}" ] && ! xvfb_runs; then
    say "starting Xvfb :99"
    rm -f /tmp/.X99-lock /tmp/.X11-unix/X99
    setsid nohup Xvfb :99 -screen 0 1280x1024x24 -nolisten tcp > "$VENDOR_LOG_DIR/xvfb.log" 2>&1 < /dev/null 9>&- &
    echo $! > "$VENDOR_LOG_DIR/xvfb.pid"
    for _ in $(seq 1 50); do
        xvfb_runs && break
        sleep 0.2
    done
    xvfb_runs || { say "Xvfb did not start"; cat "$VENDOR_LOG_DIR/xvfb.log"; exit 1; }
fi

say "ready: https://localhost, https://$SERVER_HOST, Flexbox 127.0.0.1:$FLEXBOX_PORT, logs in $VENDOR_LOG_DIR"
