#!/usr/bin/env bash
# Stand-in for the update server: a static file server (Python's http.server) on 127.0.0.1.
#   start.sh                        serve $PELNEVEL_UPDATE_DIR (default /tmp/pelnevel-update) on port 8765
#   start.sh stop                   stop it
#   start.sh offer FILE VERSION     copy FILE there and write update.json offering it as VERSION
# Point the program at it with PELNEVEL_UPDATE_URL=http://127.0.0.1:8765/update.json.
set -euo pipefail
DIR=${PELNEVEL_UPDATE_DIR:-/tmp/pelnevel-update}
PORT=${PELNEVEL_UPDATE_PORT:-8765}
mkdir -p "$DIR"
case "${1:-start}" in
  stop)
    [ -f "$DIR/.pid" ] && kill "$(cat "$DIR/.pid")" 2>/dev/null || true
    rm -f "$DIR/.pid"
    ;;
  offer)
    cp "$2" "$DIR/"
    name=$(basename "$2")
    sum=$(sha256sum "$2" | cut -d' ' -f1)
    printf '{"Version":"%s","Notes":"","NotesEn":"","Url":"%s","Sha256":"%s"}\n' "$3" "$name" "$sum" > "$DIR/update.json"
    ;;
  start)
    "$0" stop
    nohup /usr/bin/python3 -m http.server "$PORT" --bind 127.0.0.1 --directory "$DIR" </dev/null >"$DIR/.log" 2>&1 &
    echo $! > "$DIR/.pid"
    for _ in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.1; done
    echo "Update stand-in serves $DIR at http://127.0.0.1:$PORT/update.json"
    ;;
esac
