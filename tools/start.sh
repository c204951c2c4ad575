#!/usr/bin/env bash
# Starts slapd and the control service (007 under mono-service) of a folder that tools/setup.sh
# set up; returns when the service's ports 52443-52445 answer.   usage: tools/start.sh [folder]
# The service writes its console to folder/service.log and its pid to folder/service.pid.
set -euo pipefail
dir=$(cd "${1:-/tmp/security-run}" && pwd)
. "$dir/env"
root=$dir/root
[ "$(readlink "/usr/share/Cognex/Cognex Network Server")" = "$root" ] || { echo "the data folder is another folder's: tools/setup.sh $dir" >&2; exit 1; }
alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
busy() { echo "port $1 is taken by another program (another folder's service?): stop it first" >&2; exit 1; }

# slapd with the configuration the service keeps (ControlServiceConfigurator writes it), as the
# services table starts it
if ! alive "$root/slapd.pid"; then
    answers 52442 && busy 52442
    slapd -h ldap://127.0.0.1:52442/ -f "$root/slapd.conf"
fi
for _ in $(seq 50); do
    ldapsearch -x -H ldap://127.0.0.1:52442 -b "" -s base >/dev/null 2>&1 && break
    sleep 0.2
done

if ! alive "$dir/service.pid"; then
    answers 52443 && busy 52443
    rm -f "$dir/service.pid"
    (cd "$SECURITY_BIN" && exec setsid mono-service --no-daemon -l:"$dir/service.pid" -m:CognexNetworkServer \
        Cognex.NetworkServer.ControlService.exe </dev/null >>"$dir/service.log" 2>&1 &)
fi
for _ in $(seq 150); do
    answers 52445 && { echo "control service running (pid $(cat "$dir/service.pid"))"; exit 0; }
    sleep 0.2
done
echo "the control service did not start: see $dir/service.log and $dir/eventlog" >&2
exit 1
