#!/usr/bin/env bash
# Serves src/ (built into src/bin/) on 127.0.0.1:PORT (8080 by default): nginx in front of
# fastcgi-mono-server4 on 127.0.0.1:FCGI_PORT (PORT + 1 by default). Ctrl-C or SIGTERM stops both.
set -eu
root=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
fcgi=${2:-$((port + 1))}
run=$root/run/$port
mkdir -p "$run/tmp"
sed -e "s|@PORT@|$port|" -e "s|@FCGI_PORT@|$fcgi|" -e "s|@ROOT@|$root/src|" "$root/nginx.conf" > "$run/nginx.conf"
export MONO_IOMAP=all
trap 'kill $(jobs -p) 2>/dev/null' EXIT
cd "$root/src"
fastcgi-mono-server4 --applications=/:. --socket=tcp:127.0.0.1:$fcgi &
nginx -p "$run" -c nginx.conf -e error.log &
wait -n
