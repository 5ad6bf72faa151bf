#!/usr/bin/env bash
# Builds everything into bin/ (the .NET projects, the native stand-ins of stubs/native, the
# HTTPS certificate of the service's port), then:
#   bash run.sh test       runs the tests
#   bash run.sh velsaTor   starts the velsaTor service
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all

build() {
    dotnet build velsaTor.slnx -nologo -v q
    make -s -C stubs/native
    local port cert=~/.config/.mono/httplistener
    port=$(sed -n 's/.*key="Port" value="\([0-9]*\)".*/\1/p' 005_velsaTor/App.config)
    mkdir -p "$cert"
    [ -f "$cert/$port.cer" ] || (cd "$cert" && makecert -r -n CN=localhost -sv "$port.pvk" "$port.cer" >/dev/null)
}

# Runs a program of bin/ under Mono, in Xvfb when there is no display.
run() {
    cd bin
    if [ -n "$DISPLAY" ]; then exec mono "$@"; else exec xvfb-run -a mono "$@"; fi
}

case "$1" in
    test) build; dotnet test tests/Tests.csproj --no-build ;;
    velsaTor) build; run velsaTor.exe ;;
    # The Falcon terminal stand-in on BLUETOOTH_PEER_PORT, and the BrimeBex example against it.
    brimebex) build; cd bin; export BLUETOOTH_PEER_PORT=${BLUETOOTH_PEER_PORT:-9370}
        mono FalconTerminal.exe & trap "kill $!" EXIT
        until (: </dev/tcp/127.0.0.1/$BLUETOOTH_PEER_PORT) 2>/dev/null; do sleep 0.2; done
        mono BrimeBexExample.exe ;;
    *) echo "usage: bash run.sh test|velsaTor"; exit 2 ;;
esac
