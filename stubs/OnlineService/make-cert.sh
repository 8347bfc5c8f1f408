#!/bin/bash
# Part of the online service stand-in: makes a local certificate authority and a
# certificate for train.service.example and train.api.example, makes Debian and Mono trust the
# authority, and names both hosts as 127.0.0.1 in /etc/hosts. Needs root; run once per machine.
set -e
TLS="${NORVELOR_STANDIN_DATA:-/tmp/norvelor-online}/tls"
mkdir -p "$TLS" && cd "$TLS"
if [ ! -f server.pem ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=Norvelor stand-in CA" -keyout ca.key -out ca.pem 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=train.service.example" -keyout server.key -out server.csr 2>/dev/null
    printf "subjectAltName=DNS:train.service.example,DNS:train.api.example\n" > san.ext
    openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 365 -extfile san.ext -out server.pem 2>/dev/null
fi
cp ca.pem /usr/local/share/ca-certificates/norvelor-standin-ca.crt
update-ca-certificates >/dev/null 2>&1
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
grep -q "train.service.example" /etc/hosts || echo "127.0.0.1 train.service.example train.api.example" >> /etc/hosts
