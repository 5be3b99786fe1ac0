#!/usr/bin/env bash
# Setup for the download portal stand-in (stubs/DownloadPortalServer): points the host names of the
# accessor's ServerType at this machine and makes the stand-in's HTTPS certificate trusted. Run as root;
# running it again changes nothing.
#  - hosts file: ProductionGlobal, ProductionCn and Test -> 127.0.0.1 (where the stand-in listens);
#    TestCn -> 127.0.0.2, also this machine but nothing listens there: the "server not running" case.
#  - a self-signed certificate for the four names (key beside it in /etc/ssl/private), added to the
#    system trust store, which .NET on Linux reads.
set -euo pipefail

CRT=/usr/local/share/ca-certificates/powdimpedmeas-portal.crt
KEY=/etc/ssl/private/powdimpedmeas-portal.key
UP="cloud.portal.example portal-cn.example cloud-dev.portal.example"
DOWN="cloud-test.portal-cn.example"

if ! command -v openssl >/dev/null || ! command -v update-ca-certificates >/dev/null; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get update -qq
    apt-get install -y -qq openssl ca-certificates >/dev/null
fi

if [ ! -f "$CRT" ] || [ ! -f "$KEY" ]; then
    mkdir -p "$(dirname "$CRT")" "$(dirname "$KEY")"
    san=$(printf 'DNS:%s,' $UP $DOWN)
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=PowdImpedMeas portal stand-in" \
        -keyout "$KEY" -out "$CRT" -addext "subjectAltName=${san%,}" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "extendedKeyUsage=serverAuth" 2>/dev/null
    chmod 600 "$KEY"
    update-ca-certificates >/dev/null
fi

add_host() {
    grep -qE "^[^#]*[[:space:]]$2([[:space:]]|$)" /etc/hosts || echo "$1 $2" >> /etc/hosts
}
for h in $UP; do add_host 127.0.0.1 "$h"; done
add_host 127.0.0.2 "$DOWN"
