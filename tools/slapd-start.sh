#!/usr/bin/env bash
# Starts the project's own slapd on 127.0.0.1:52442 (plain ldap, no SSL) from a folder of its own;
# no system configuration is touched.   usage: tools/slapd-start.sh [folder]
# folder (default $LDAP_DIR or /tmp/security-slapd) gets slapd.conf, cognex.schema, slapd.pid, data/.
# The seed is loaded only into an empty database. Root DN o=cognexRoot, password cnsRootPassword
# (rootpw in slapd.conf.template; 005's LDAPConnectionFactory.GetRootConnection binds with them).
set -euo pipefail
src=$(cd "$(dirname "$0")/.." && pwd)/010_CognexNetworkServerControlServic/src
dir=${1:-${LDAP_DIR:-/tmp/security-slapd}}
mkdir -p "$dir/data" "$dir/ssl"
dir=$(cd "$dir" && pwd)
cp "$src/Directory/cognex.schema" "$dir/"

# the replacements of ControlServiceConfigurator.ConfigureLDAPService, in its order, for a local setup
conf=$(<"$src/slapd.conf.template")
for kv in "@InstallDir=/usr" "@CDSRootDir=$dir" "@CDSDataDir=$dir/data" "@Suffix=o=cognexRoot" \
          "@RootDN=o=cognexRoot" "@TLSEnabled=#" "@RemoteAuthEnabled=#" "@ReplicationEnable=#" \
          "@MasterEnable=#" "@SlaveEnable=#" "@MasterServerAddress=" "@RemoteAuthBindings=" \
          "@RemoteAuthCacertDir=$dir/ssl" "@RemoteAuthRetries=3" "@RemoteAuthValidateCerts=off"; do
    conf=${conf//"${kv%%=*}"/"${kv#*=}"}
done
printf '%s\n' "$conf" > "$dir/slapd.conf"

[ -e "$dir/data/data.mdb" ] || slapadd -f "$dir/slapd.conf" -l "$src/Directory/seed.ldif"

if [ -f "$dir/slapd.pid" ] && kill -0 "$(cat "$dir/slapd.pid")" 2>/dev/null; then
    echo "slapd already running (pid $(cat "$dir/slapd.pid"))"
    exit 0
fi
slapd -h "ldap://127.0.0.1:52442/" -f "$dir/slapd.conf"
for _ in $(seq 50); do
    ldapsearch -x -H ldap://127.0.0.1:52442 -b "" -s base >/dev/null 2>&1 && exit 0
    sleep 0.2
done
echo "slapd does not answer on 127.0.0.1:52442" >&2
exit 1
