#!/usr/bin/env bash
# Stops the slapd that tools/slapd-start.sh started.   usage: tools/slapd-stop.sh [folder]
set -uo pipefail
dir=${1:-${LDAP_DIR:-/tmp/security-slapd}}
pid=$(cat "$dir/slapd.pid" 2>/dev/null) || exit 0
kill "$pid" 2>/dev/null || exit 0
for _ in $(seq 50); do
    kill -0 "$pid" 2>/dev/null || exit 0
    sleep 0.2
done
echo "slapd (pid $pid) did not stop" >&2
exit 1
