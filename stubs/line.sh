#!/usr/bin/env bash
# Stand-in serial line with a meter on it: socat makes a pseudo-terminal pair, the meter stand-in
# (stubs/meter) answers the given addresses on one end, and the command runs with the other end at
# PORT (also exported as METER_PORT) and stubs/serial preloaded, so SerialPort can open a pty.
# Usage: stubs/line.sh PORT ADDR[,ADDR...] COMMAND...
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=$1 addrs=$2
shift 2
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$tmp"; rm -f "$port"' EXIT
gcc -shared -fPIC -O2 -o "$tmp/libtiocm.so" "$here/serial/tiocm.c" -ldl
socat pty,raw,echo=0,link="$tmp/meter" pty,raw,echo=0,link="$port" &
for i in $(seq 50); do [ -e "$tmp/meter" ] && [ -e "$port" ] && break; sleep 0.1; done
python3 "$here/meter/meter.py" "$tmp/meter" "$addrs" &
export METER_PORT=$(readlink -f "$port")
LD_PRELOAD="$tmp/libtiocm.so${LD_PRELOAD:+:$LD_PRELOAD}" "$@"
