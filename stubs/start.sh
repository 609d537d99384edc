#!/usr/bin/env bash
# Starts the kiosk (GalneRaRecover.exe) or its updater (DortaDex.exe) under Mono against the
# stand-ins: runs setup.sh, builds both programs, puts DortaDex.exe beside GalneRaRecover.exe,
# writes RecoverConfig.xml and KeyboxConfig.xml there when they are missing, then runs the
# program in that folder with DISPLAY set (:99, Xvfb, when DISPLAY is unset).
# Usage: stubs/start.sh kiosk|dortadex [args...]   e.g. stubs/start.sh kiosk autoInitiate
set -euo pipefail

STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
ROOT="$(dirname "$STUBS")"
OUT="$ROOT/GalneRaRecover/bin/Debug/net48"
# The kiosk's locker GUID; data/keybox-queue.json holds a job for it.
KIOSK_GUID="5b7e4c2a-91d3-4f68-a2e0-6c3b8d1f0e57"

case "${1:-}" in
    kiosk) program=GalneRaRecover.exe ;;
    dortadex) program=DortaDex.exe ;;
    *) echo "usage: $0 kiosk|dortadex [args...]" >&2; exit 2 ;;
esac
shift

bash "$STUBS/setup.sh"
export FLEXBOX_PORT="${FLEXBOX_PORT:-4001}"
export FLEXBOX_CLUSTERS="${FLEXBOX_CLUSTERS:-4}"

dotnet build -nologo -v q -clp:ErrorsOnly "$ROOT/GalneRaRecover/GalneRaRecover.csproj"
dotnet build -nologo -v q -clp:ErrorsOnly "$ROOT/DortaDex/DortaDex.csproj"
for f in DortaDex.exe DortaDex.exe.config; do
    if [ -f "$ROOT/DortaDex/bin/Debug/net48/$f" ]; then
        cp "$ROOT/DortaDex/bin/Debug/net48/$f" "$OUT/$f"
    fi
done

if [ ! -f "$OUT/RecoverConfig.xml" ]; then
    echo '<?xml version="1.0"?><RecoverConfig><Host>localhost</Host><UseHttps>true</UseHttps></RecoverConfig>' > "$OUT/RecoverConfig.xml"
fi
if [ ! -f "$OUT/KeyboxConfig.xml" ]; then
    # CommunicationType 1 is KeyboxService's Keybox_CommunicationIP.
    cat > "$OUT/KeyboxConfig.xml" <<EOF
<?xml version="1.0"?>
<KeyboxConfig xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
  <CommunicationType>1</CommunicationType>
  <SerialCommPort>0</SerialCommPort>
  <IPAddress>127.0.0.1</IPAddress>
  <Port>$FLEXBOX_PORT</Port>
  <KeyBox_GUID>$KIOSK_GUID</KeyBox_GUID>
  <BoxClusters>$FLEXBOX_CLUSTERS</BoxClusters>
</KeyboxConfig>
EOF
fi

cd "$OUT"
export DISPLAY="${DISPLAY:-:99}"
export MONO_IOMAP=all
exec mono "$program" "$@"
