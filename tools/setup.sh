#!/usr/bin/env bash
# Sets up on this machine what the Windows installer of the control service would: run once after
# the build (dotnet build 007_ControlServiceWindowsService/007_ControlServiceWindowsService.csproj).
#   usage: tools/setup.sh [folder]        (default /tmp/security-run)
# folder gets:
#   root/      the program's data folder; "/usr/share/Cognex/Cognex Network Server" (Mono's
#              CommonApplicationData is /usr/share) becomes a link to it. slapd.conf, cognex.schema,
#              data/ (seeded), ssl/ (site CA and server certificate, made by 006's CertificateDataCtrl)
#   registry/  HKLM for Mono (MONO_REGISTRY_PATH): SOFTWARE\OpenLDAP InstallDir = folder/openldap,
#              which holds openssl.exe (the system's openssl)
#   config/    XDG_CONFIG_HOME: .mono/httplistener/52443.cer/.pvk, the HTTPS certificate of port 52443
#   services   the service-control stand-in's table (SECURITY_SERVICES)
#   eventlog/  MONO_EVENTLOG_TYPE=local:folder/eventlog
#   env        the variables tools/start.sh runs the service with
set -euo pipefail
repo=$(cd "$(dirname "$0")/.." && pwd)
bin=${SECURITY_BIN:-$repo/007_ControlServiceWindowsService/bin/Debug}
dir=${1:-/tmp/security-run}
mkdir -p "$dir"
dir=$(cd "$dir" && pwd)
root=$dir/root
cns="/usr/share/Cognex/Cognex Network Server"
[ -f "$bin/Cognex.NetworkServer.ControlService.exe" ] || { echo "build 007 first (no $bin)" >&2; exit 1; }

mkdir -p "$root" "$dir/eventlog" "$dir/openldap" "$dir/registry/LocalMachine/software/openldap" "$dir/config/.mono/httplistener"
ln -sfn "$(command -v openssl)" "$dir/openldap/openssl.exe"
printf '<values>\n<value name="InstallDir" type="string">%s</value>\n</values>\n' "$dir/openldap" \
    > "$dir/registry/LocalMachine/software/openldap/values.xml"

mkdir -p "$(dirname "$cns")"
other=$(dirname "$(readlink "$cns" 2>/dev/null || echo /nowhere/root)")
if [ "$other" != "$dir" ] && [ -f "$other/service.pid" ] && kill -0 "$(cat "$other/service.pid")" 2>/dev/null; then
    echo "the service of $other is running: tools/stop.sh $other first" >&2; exit 1
fi
if [ -L "$cns" ]; then rm "$cns"; elif [ -d "$cns" ]; then rmdir "$cns" || { echo "$cns holds data: move it away" >&2; exit 1; }; fi
ln -s "$root" "$cns"

cat > "$dir/env" <<EOF
export MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$dir/eventlog MONO_REGISTRY_PATH=$dir/registry
export SECURITY_SERVICES=$dir/services XDG_CONFIG_HOME=$dir/config SECURITY_NODE_ADDRESS=127.0.0.1 SECURITY_BIN=$bin
EOF
. "$dir/env"
cat > "$dir/services" <<EOF
OpenLDAP-slapd|OpenLDAP|$root/slapd.pid|slapd -h ldap://127.0.0.1:52442/ -f "$root/slapd.conf"
Cognex Network Server Service|Cognex Network Server|$dir/service.pid|"$repo/tools/start.sh" "$dir"
EOF

# slapd.conf from the template, the schema and the seeded database
"$repo/tools/slapd-start.sh" "$root" >/dev/null
"$repo/tools/slapd-stop.sh" "$root"

# site CA and server certificate, then the server certificate for Mono's HttpListener
if [ ! -f "$root/ssl/servercert.cer" ]; then
    cat > "$dir/certificates.cs" <<'EOF'
using System.Collections.Generic;
using System.Net;
using Cognex.NetworkServer.Manager;

static class Certificates
{
    static void Main(string[] args)
    {
        var altNames = CertificateDataCtrl.GetSubjectAlternativeNames(new List<string> { "localhost" }, new List<string> { "127.0.0.1" });
        new CertificateDataCtrl().ConfigureDefaultCertificates(args[0], CertificateDataCtrl.CreateSslConfig(Dns.GetHostName(), altNames),
            CertificateDataCtrl.GetSSLCACertTemplate(), CertificateDataCtrl.GetSSLServerCertTemplate());
    }
}
EOF
    mcs -nologo -r:"$bin/Cognex.NetworkServer.dll" -out:"$dir/certificates.exe" "$dir/certificates.cs"
    MONO_PATH=$bin mono "$dir/certificates.exe" "$root"
fi
cp "$root/ssl/servercert.cer" "$dir/config/.mono/httplistener/52443.cer"
openssl rsa -in "$root/ssl/serverkey.pem" -outform PVK -pvk-none -out "$dir/config/.mono/httplistener/52443.pvk" 2>/dev/null
echo "set up in $dir"
