#!/usr/bin/env bash
# Stand-in for the user's A1 certificate: makes a self-signed test certificate, imports it with its
# private key into Mono's personal store of the current user (what Certificado.BuscaNroSerie
# searches), and prints its serial number, the value callers pass as noSerieCert.
set -euo pipefail
dir=$(mktemp -d)
trap 'rm -rf "$dir"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$dir/k.pem" -out "$dir/c.pem" -days 365 \
  -subj "/CN=${1:-x509cert teste}" 2>/dev/null
openssl pkcs12 -export -legacy -in "$dir/c.pem" -inkey "$dir/k.pem" -out "$dir/c.pfx" -passout pass:teste
certmgr -importKey -c -p teste My "$dir/c.pfx" >/dev/null
certmgr -add -c -p teste My "$dir/c.pfx" >/dev/null
openssl x509 -in "$dir/c.pem" -noout -serial | sed 's/^serial=//'
