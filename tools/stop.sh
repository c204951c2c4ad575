#!/usr/bin/env bash
# Stops the control service and slapd that tools/start.sh started.   usage: tools/stop.sh [folder]
set -uo pipefail
dir=${1:-/tmp/security-run}
pid=$(cat "$dir/service.pid" 2>/dev/null) && kill "$pid" 2>/dev/null && for _ in $(seq 50); do
    kill -0 "$pid" 2>/dev/null || break
    sleep 0.2
done
"$(dirname "$0")/slapd-stop.sh" "$dir/root"
