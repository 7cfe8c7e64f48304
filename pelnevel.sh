#!/usr/bin/env bash
# PelneVel on Debian with Mono:
#   ./pelnevel.sh test   install what is missing, start the stub mail server, build, run the tests
#   ./pelnevel.sh run    install what is missing, start the stub mail server, build, start the program
# Runs as root (apt-get). Without a DISPLAY the program and the tests get a virtual one (Xvfb).
set -euo pipefail
cd "$(dirname "$0")"

install_missing() {
  if ! command -v mono >/dev/null || ! command -v dovecot >/dev/null || ! command -v xvfb-run >/dev/null \
     || ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq mono-complete ca-certificates-mono xvfb xauth dovecot-imapd python3-aiosmtpd openssl >/dev/null
  fi
}

with_display() {
  if [ -n "${DISPLAY:-}" ]; then "$@"; else xvfb-run -a -s "-screen 0 1400x900x24" "$@"; fi
}

install_missing
stubs/mailserver/start.sh
stubs/update/start.sh
case "${1:-test}" in
  test)
    log=$(mktemp)
    status=0
    with_display dotnet test PelneVel.slnx 2>&1 | tee "$log" || status=$?
    passed=$(grep -oP 'Passed:\s+\K[0-9]+' "$log" | tail -1 || true)
    failed=$(grep -oP 'Failed:\s+\K[0-9]+' "$log" | tail -1 || true)
    echo "${passed:-0} passed, ${failed:-0} failed"
    exit $status
    ;;
  run)
    dotnet build src/PelneVel.csproj -nologo -v q
    # The update check asks the stand-in of stubs/update when it runs, else nothing outside.
    export PELNEVEL_UPDATE_URL=${PELNEVEL_UPDATE_URL:-http://127.0.0.1:8765/update.json}
    with_display mono src/bin/Debug/net48/PelneVel.exe
    ;;
  *) echo "usage: $0 test|run" >&2; exit 2 ;;
esac
