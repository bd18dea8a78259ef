#!/bin/sh
# Prepares this machine for the gateway stand-in (stubs/gateway). Run as root; safe to run again.
# - maps the gateway host names that RadarRouting tries to 127.0.0.1 in /etc/hosts
# - makes a self-signed certificate for them with openssl
# - trusts that certificate system-wide
set -e
hosts="gw.vpnservice.example gw.backuproute.example"
for host in $hosts; do
    grep -q "[[:space:]]$host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
cert=/usr/local/share/ca-certificates/brinolia-gateway.crt
key=/etc/ssl/private/brinolia-gateway.key
if [ ! -s "$cert" ] || [ ! -s "$key" ]; then
    mkdir -p "$(dirname "$cert")" "$(dirname "$key")"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=BrinoLia gateway stand-in" \
        -addext "subjectAltName=DNS:$(echo $hosts | sed 's/ /,DNS:/g')" \
        -keyout "$key" -out "$cert" 2>/dev/null
fi
update-ca-certificates >/dev/null 2>&1
