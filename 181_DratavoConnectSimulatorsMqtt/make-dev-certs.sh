#!/bin/sh
# Makes what the MQTT/TCP printer simulator host needs to start on this machine and installs its
# settings (/usr/share/DRATAVO/Connect/Simulators.Mqtt, i.e. %ProgramData%\DRATAVO\Connect\... on Linux):
#  - Certificates/simulators-mqtt.pfx: HTTPS and TLS-printer certificate for 127.0.0.1 (no password);
#  - Certificates/encryption-certificate.pfx and EncryptionKeySecured: the component encryption
#    certificate and the AES key wrapped with it (RSA-OAEP-SHA512), which decrypt the *Secured values;
#  - Config/appsettings.json: this folder's appsettings.json with that key filled in.
# Needs openssl. Usage: sh make-dev-certs.sh
set -e
PART=$(cd "$(dirname "$0")" && pwd)
D=/usr/share/DRATAVO/Connect/Simulators.Mqtt
T=$(mktemp -d)
mkdir -p "$D/Config" "$D/Certificates"
openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj /CN=127.0.0.1 \
  -addext subjectAltName=IP:127.0.0.1,DNS:localhost -keyout "$T/tls.key" -out "$T/tls.crt" 2>/dev/null
openssl pkcs12 -export -inkey "$T/tls.key" -in "$T/tls.crt" -out "$D/Certificates/simulators-mqtt.pfx" -passout pass:
openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj /CN=SimulatorsMqttEncryption \
  -keyout "$T/enc.key" -out "$T/enc.crt" 2>/dev/null
openssl rand 32 > "$T/aes.key"
KEY=$(openssl pkeyutl -encrypt -certin -inkey "$T/enc.crt" -pkeyopt rsa_padding_mode:oaep \
  -pkeyopt rsa_oaep_md:sha512 -pkeyopt rsa_mgf1_md:sha512 -in "$T/aes.key" | base64 -w0)
# The encryption certificate's password is the lowercase SHA-512 hex of EncryptionKeySecured.
PFXPW=$(printf %s "$KEY" | sha512sum | cut -d' ' -f1)
openssl pkcs12 -export -inkey "$T/enc.key" -in "$T/enc.crt" -out "$D/Certificates/encryption-certificate.pfx" -passout "pass:$PFXPW"
sed -e "s#\"EncryptionKeySecured\": \"\"#\"EncryptionKeySecured\": \"$KEY\"#" "$PART/appsettings.json" > "$D/Config/appsettings.json"
rm -rf "$T"
echo "Installed $D/Config/appsettings.json"
