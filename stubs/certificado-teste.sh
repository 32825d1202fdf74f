#!/usr/bin/env bash
# Stand-in for the user's A1 certificate: makes a self-signed test certificate, imports it with its
# private key into Mono's personal store of the current user (what Certificado.BuscaNroSerie
# searches), and prints its serial number, the value callers pass as noSerieCert.
set -euo pipefail
dir=$(mktemp -d)
trap 'rm -rf "$dir"' EXIT
# Mono's key store does not always give back a key whose private numbers are shorter than full
# length (a leading zero byte): make keys until every one of them has its full length.
while :; do
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$dir/k.pem" -out "$dir/c.pem" -days 365 \
    -subj "/CN=x509cert teste" 2>/dev/null
  openssl rsa -in "$dir/k.pem" -noout -text 2>/dev/null | awk '
    /^[a-zA-Z]/ { n = $1; next }
    { gsub(/[ :]/, ""); if (!(n in b) && substr($0, 1, 2) == "00") $0 = substr($0, 3); b[n] += length($0) / 2 }
    END { exit !(b["privateExponent:"] == 256 && b["prime1:"] == 128 && b["prime2:"] == 128 &&
      b["exponent1:"] == 128 && b["exponent2:"] == 128 && b["coefficient:"] == 128) }' && break
done
openssl pkcs12 -export -legacy -in "$dir/c.pem" -inkey "$dir/k.pem" -out "$dir/c.pfx" -passout pass:teste
certmgr -importKey -c -p teste My "$dir/c.pfx" >/dev/null
certmgr -add -c -p teste My "$dir/c.pfx" >/dev/null
# The store shows the serial's DER bytes, with the 00 that keeps a serial whose first bit is set positive.
serial=$(openssl x509 -in "$dir/c.pem" -noout -serial | sed 's/^serial=//')
case "$serial" in [89A-F]*) serial=00$serial ;; esac
echo "$serial"
