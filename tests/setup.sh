#!/usr/bin/env bash
# Test set-up on this machine, run as root by .ci/run (and once by hand before `dotnet test`):
# a test CA that the system (and so Mono) trusts, and a certificate for localhost / 127.0.0.1
# signed by it, for the TLS servers that the tests start. Files in /var/lib/zenbetra-tests.
set -euo pipefail
D=/var/lib/zenbetra-tests
mkdir -p "$D"
cd "$D"
if [ ! -f server.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj "/CN=Zenbetra Test CA"
    openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=localhost"
    printf "subjectAltName=DNS:localhost,IP:127.0.0.1\n" > san.ext
    openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 3650 -extfile san.ext
fi
cp ca.crt /usr/local/share/ca-certificates/zenbetra-test-ca.crt
update-ca-certificates

# EET: the taxpayer's signing certificate with its key in CurrentUser\My (Mono's certmgr reads
# only legacy PKCS#12), and the stand-in service's own certificate as a .pfx. The key is made by
# Mono: its BTLS certificates take no OpenSSL-made private key from the store.
if [ ! -f eet-client.pfx ]; then
    csharp -r:Mono.Security -e 'System.IO.File.WriteAllBytes("eet-client.der", Mono.Security.Cryptography.PKCS8.PrivateKeyInfo.Encode(new System.Security.Cryptography.RSACryptoServiceProvider(2048)));'
    openssl pkey -inform DER -in eet-client.der -out eet-client.key
    openssl req -new -key eet-client.key -out eet-client.csr -subj "/CN=CZ00000019/O=Zenbetra Test"
    openssl x509 -req -in eet-client.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out eet-client.crt -days 3650
    openssl pkcs12 -export -legacy -in eet-client.crt -inkey eet-client.key -out eet-client.pfx -passout pass:test
    openssl pkcs12 -export -legacy -in server.crt -inkey server.key -out server.pfx -passout pass:test
fi
certmgr -add -c -p test My eet-client.pfx

# Firebird for 003: the server from Debian's packages, started here (there is no systemd), and a
# folder for the tests' databases that the user firebird can write to.
if ! pgrep -x firebird >/dev/null; then
    su -s /bin/sh firebird -c "/usr/sbin/fbguard -daemon -forever"
    for i in $(seq 1 50); do (echo > /dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 0.2; done
fi
mkdir -p "$D/db"
chown firebird:firebird "$D/db"
