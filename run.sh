#!/bin/bash
# WebPMS: bash run.sh install | test | start
set -e
cd "$(dirname "$0")"
R=$PWD/.run
if [ "$1" = install ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx-light postgresql curl
    exit
fi
dotnet build WebPMS.slnx
pkill -f "$R/" && sleep 2 || true
mkdir -p "$R" /var/tmp/WebPMS/LINE
service postgresql start
if ! su postgres -c "psql -Atc \"SELECT 1 FROM pg_roles WHERE rolname = 'webpms'\"" | grep -q 1; then
    su postgres -c "psql -c \"CREATE ROLE webpms LOGIN PASSWORD 'webpms'\" && createdb -O webpms NEWPMS"
fi
export PGPASSWORD=webpms PGOPTIONS="-c client_min_messages=warning"
psql -q -h 127.0.0.1 -U webpms NEWPMS -f src/WebPMS/App_Data/NEWPMS.sql
[ "$1" = test ] && psql -q -h 127.0.0.1 -U webpms NEWPMS -f tests/seed.sql && LINE_TOKENS="tokA tokB"
export LINE_LOG=$R/linenotify.log
setsid dotnet stubs/LineNotify/bin/Debug/net10.0/LineNotify.dll http://127.0.0.1:8081/ "$LINE_LOG" $LINE_TOKENS > "$R/linenotify.out" 2>&1 < /dev/null &
setsid fastcgi-mono-server4 /applications=/:"$PWD/src/WebPMS" /socket=tcp:127.0.0.1:9000 /logfile="$R/mono.log" > "$R/mono.out" 2>&1 < /dev/null &
nginx -p "$R/" -c "$PWD/nginx.conf"
timeout 300 bash -c "until curl -sf -o /dev/null http://localhost:8080/MainPage.aspx; do sleep 1; done"
if [ "$1" = test ]; then
    trap 'pkill -f "$R/"' EXIT
    dotnet test --no-build tests
else
    echo "WebPMS is up: open http://localhost:8080/MainPage.aspx"
fi
