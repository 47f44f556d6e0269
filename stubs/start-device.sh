#!/usr/bin/env bash
# Starts the stand-in for the comms device and its loggers: a socat pseudo-terminal pair, the device
# simulator on one end, and prints the program's port and the environment settings it needs.
# Usage: stubs/start-device.sh [data-file] [folder for the port links]
set -euo pipefail
stubs="$(cd "$(dirname "$0")" && pwd)"
data="$(realpath "${1:-$stubs/DeviceSimulator/sample-device.txt}")"
dir="$(realpath "${2:-$(mktemp -d /tmp/syderex-device.XXXXXX)}")"
mkdir -p "$dir"
exe="$stubs/DeviceSimulator/bin/Debug/net48/DeviceSimulator.exe"

[ -f "$exe" ] || dotnet build "$stubs/DeviceSimulator/DeviceSimulator.csproj" -v q -nologo >&2
if [ ! -f "$stubs/bin/ptyshim.so" ] && [ -f "$stubs/ptyshim.c" ]; then
    mkdir -p "$stubs/bin"
    gcc -shared -fPIC -O2 -o "$stubs/bin/ptyshim.so" "$stubs/ptyshim.c" -ldl
fi

rm -f "$dir/program" "$dir/device"
nohup socat -d -d pty,raw,echo=0,link="$dir/program" pty,raw,echo=0,link="$dir/device" >"$dir/socat.log" 2>&1 &
echo $! >"$dir/socat.pid"
for _ in $(seq 50); do [ -e "$dir/program" ] && [ -e "$dir/device" ] && break; sleep 0.1; done
nohup mono "$exe" "$dir/device" "$data" >"$dir/device.log" 2>&1 &
echo $! >"$dir/device.pid"
sleep 0.5
kill -0 "$(cat "$dir/device.pid")" || { cat "$dir/device.log" >&2; exit 1; }

serial="$(sed -n 's/^[[:space:]]*serial[[:space:]]*=[[:space:]]*//p' "$data" | head -n1)"
echo "port: $dir/program"
echo "export LD_PRELOAD=$stubs/bin/ptyshim.so"
echo "export SYDEREX_USB_DEVICES=$dir/program=${serial:-SIM00001}"
echo "# log: $dir/device.log; stop: kill \$(cat $dir/device.pid $dir/socat.pid)"
