#!/usr/bin/env bash
# Builds everything into bin/ (the .NET projects, the native stand-ins of stubs/native, the
# HTTPS certificate of the service's port), then:
#   bash run.sh test       runs the tests
#   bash run.sh velsaTor   starts the velsaTor service
#   bash run.sh cryptoexample   runs the SampleCryptoAPI wrapper example on keys made by openssl
#   bash run.sh vfservice  starts the PIN pad service (008) with the PIN pad stand-in on bin/COM3
#   bash run.sh photocapture   starts the photo capture example of 001
#   bash run.sh fpenroll [fingers]   opens the fingerprint enrolment dialog (Morpho scanner)
#   bash run.sh devices    starts the payment device stand-ins (kiosk COM5, Kaifa COM6, PAX COM7)
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all

build() {
    dotnet build velsaTor.slnx -nologo -v q
    make -s -C stubs/native
    cascades
    local port cert=~/.config/.mono/httplistener
    port=$(sed -n 's/.*key="Port" value="\([0-9]*\)".*/\1/p' 005_velsaTor/App.config)
    mkdir -p "$cert"
    # makecert keeps a .pvk that is there, so a key that Mono's TLS cannot load goes first.
    while [ ! -f "$cert/$port.cer" ] || unloadable_key "$cert/$port.pvk"; do
        (cd "$cert" && rm -f "$port.pvk" && makecert -r -n CN=localhost -sv "$port.pvk" "$port.cer" >/dev/null)
    done
    # The IFIS server's certificate beside the exe (its private key too, for checking answers).
    [ -f bin/cert/ifis_server.crt ] || (mkdir -p bin/cert && openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=ifis_server -days 365 -keyout bin/cert/ifis_server.key -out bin/cert/ifis_server.crt 2>/dev/null)
    # FP_SCANNER (futronic, pb510, morpho, uru) is the fingerprint scanner stand-in plugged in.
    (cd bin && sh ../stubs/scanners/plug.sh "$FP_SCANNER")
    # Mono's file registry gets the MachineGuid a Windows install has, from /etc/machine-id.
    local reg=/etc/mono/registry/LocalMachine/software/microsoft/cryptography
    if [ ! -f "$reg/values.xml" ]; then
        mkdir -p "$reg"
        printf '<values>\n<value name="MachineGuid"\ntype="string">%s</value>\n</values>\n' \
            "$(sed 's/\(.\{8\}\)\(.\{4\}\)\(.\{4\}\)\(.\{4\}\)/\1-\2-\3-\4-/' /etc/machine-id)" > "$reg/values.xml"
    fi
    # The Everycom receipt printer's stand-in: CUPS's PDF printer (cups-pdf, into ~/PDF), the default.
    lpstat -r | grep -q "is running" || cupsd
    lpstat -v Everycom >/dev/null 2>&1 || { lpadmin -p Everycom -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd && lpadmin -d Everycom; } 2>/dev/null
}

# Succeeds when the RSA key of the .pvk has a D, DP, DQ or IQ whose top byte is 0 and the next below
# 0x80, which Mono's TLS (btls) cannot load: the service would reset every HTTPS connection.
unloadable_key() {
    python3 - "$1" <<'EOF'
import struct, sys
k = open(sys.argv[1], 'rb').read()
n = struct.unpack_from('<I', k, 36)[0] // 8; h = n // 2  # the key's length, from its RSAPUBKEY
# After the headers (44 bytes), N (n bytes), P and Q (h): DP, DQ, IQ (h) and D (n), little-endian.
ends = [44 + n + 3 * h, 44 + n + 4 * h, 44 + n + 5 * h, 44 + 2 * n + 5 * h]
sys.exit(0 if any(k[end - 1] == 0 and k[end - 2] < 0x80 for end in ends) else 1)
EOF
}

# 001's Haar cascades (bin/HaarCascades/) and a face photo (bin/mona.png), from Debian's
# node-opencv package, unpacked from its .deb (its Node.js dependency clashes with other Node.js).
cascades() {
    [ -f bin/HaarCascades/mouth.xml ] && [ -f bin/mona.png ] && return
    local tmp data f
    tmp=$(mktemp -d)
    (cd "$tmp" && { apt-get download node-opencv || { apt-get update && apt-get download node-opencv; }; } >/dev/null 2>&1)
    dpkg-deb -x "$tmp"/node-opencv_*.deb "$tmp"
    data=$(echo "$tmp"/usr/lib/*/nodejs/opencv/data)
    mkdir -p bin/HaarCascades
    cp "$data/haarcascade_frontalface_alt.xml" bin/HaarCascades/face.xml
    for f in lefteye righteye nose mouth; do cp "$data/haarcascade_mcs_$f.xml" bin/HaarCascades/$f.xml; done
    cp "$tmp/usr/share/doc/node-opencv/examples/files/mona.png" bin/
    rm -rf "$tmp"
}

# Runs a program of bin/ under Mono, in Xvfb when there is no display.
run() {
    cd bin
    if [ -n "$DISPLAY" ]; then exec mono "$@"; else exec xvfb-run -a mono "$@"; fi
}

case "$1" in
    # -noreset: Xvfb resets when its last client (a service a test ended) leaves, and a display
    # opened during the reset fails; the test host opens its own after many such services.
    test) build; [ -n "$DISPLAY" ] || x="xvfb-run -a -s -noreset"; $x dotnet test tests/Tests.csproj --no-build ;;
    velsaTor) build; LD_PRELOAD=$PWD/bin/libptyshim.so run velsaTor.exe ;;
    cryptoexample) build; keys=$(mktemp -d); trap 'rm -rf "$keys"' EXIT
        openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=example -days 1 -keyout "$keys/key.pem" -out "$keys/cert.pem" 2>/dev/null
        openssl pkcs12 -export -inkey "$keys/key.pem" -in "$keys/cert.pem" -passout pass:example -out "$keys/id.p12"
        openssl genpkey -algorithm RSA -out "$keys/customer.pem" 2>/dev/null
        (cd bin && mono CryptoExample.exe "$keys" example) ;;
    vfservice) build; python3 stubs/serial/pinpad.py bin/COM3 & trap "kill $!" EXIT
        cd bin; LD_PRELOAD=$PWD/libptyshim.so mono VFServiceHost.exe ;;
    # The Falcon terminal stand-in on BLUETOOTH_PEER_PORT, and the BrimeBex example against it.
    brimebex) build; cd bin; export BLUETOOTH_PEER_PORT=${BLUETOOTH_PEER_PORT:-9370}
        mono FalconTerminal.exe & trap "kill $!" EXIT
        until (: </dev/tcp/127.0.0.1/$BLUETOOTH_PEER_PORT) 2>/dev/null; do sleep 0.2; done
        mono BrimeBexExample.exe ;;
    photocapture) build; CAMERA_FRAMES=${CAMERA_FRAMES:-$PWD/bin/mona.png} run PhotoCaptureExample.exe ;;
    fpenroll) build; run FPEnrollExample.exe "${@:2}" ;;
    devices) mkdir -p bin; make -s -C stubs/native; cd bin; exec python3 ../stubs/serial/devices.py kiosk=COM5 kaifa=COM6 pax=COM7 ;;
    *) echo "usage: bash run.sh test|velsaTor|cryptoexample|vfservice|brimebex|photocapture|fpenroll|devices"; exit 2 ;;
esac
