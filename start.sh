#!/bin/sh
# The start command: does the installer's part on this machine, then runs BCEngine against the
# stand-in scanner. A scan is a barcode's bytes written to bin/scanner (see README.md).
set -e
top=$(cd "$(dirname "$0")" && pwd)
cd "$top"
gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c -ldl
dotnet build -nologo -v q BCEngine.csproj
install=$top/bin/Debug/net48
[ -f "$install/BarcodeEncoded.mdb" ] || sqlite3 "$install/BarcodeEncoded.mdb" < "$install/BarcodeEncoded.sql"
# HKLM\SOFTWARE\ELBEVEL\BARCODE InstallPath, ending in a separator
export MONO_REGISTRY_PATH="$top/bin/registry"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/software/elbevel/barcode"
echo "<values><value name=\"InstallPath\" type=\"string\">$install/</value></values>" \
    > "$MONO_REGISTRY_PATH/LocalMachine/software/elbevel/barcode/values.xml"
# The scanner: a pty pair; BCEngine reads one end, a scan is written to the other.
socat pty,raw,echo=0,link="$top/bin/scanner" pty,raw,echo=0,link="$top/bin/bcengine-port" &
socat_pid=$!
trap 'kill $socat_pid' EXIT
while [ ! -e "$top/bin/bcengine-port" ]; do sleep 0.1; done
sed -i "s|key=\"PortName\" value=\"[^\"]*\"|key=\"PortName\" value=\"$top/bin/bcengine-port\"|" "$install/BCEngine.exe.config"
echo "BCEngine is reading the scanner; scan by writing to $top/bin/scanner"
[ -n "$DISPLAY" ] || xvfb=" xvfb-run -a"
$xvfb env LD_PRELOAD="$top/stubs/libkernel32.so" mono "$install/BCEngine.exe"
