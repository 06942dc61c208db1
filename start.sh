#!/usr/bin/env bash
# Starts the BridaNix site on http://127.0.0.1:PORT/ and keeps it running (Ctrl+C stops it):
# nginx in front of Mono's fastcgi-mono-server4, and the IP location stand-in of stubs/.
#   ./start.sh [PORT] [SITE_FOLDER]      defaults: 8080 and ./site (built first when site/bin is missing)
set -e
cd "$(dirname "$0")"
PORT=${1:-8080}
SITE=$(realpath "${2:-site}")
[ -f "$SITE/bin/BridaNix.dll" ] || dotnet build BridaNix.csproj -nologo -v q
[ -f "$SITE/db/db.db3" ] || sqlite3 "$SITE/db/db.db3" < "$SITE/db/schema.sql"
mkdir -p "$SITE/upload" "$SITE/UploadedFiles" "$SITE/backup" "$SITE/license"
RUN=$(mktemp -d /tmp/bridanix-run.XXXXXX)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$RUN"' EXIT INT TERM

python3 stubs/ipinfo.py "$RUN/ipinfo.port" &
while [ ! -s "$RUN/ipinfo.port" ]; do sleep 0.1; done
cat > "$SITE/run.config" <<CONF
<appSettings><add key="IpInfoUrl" value="http://127.0.0.1:$(cat "$RUN/ipinfo.port")/service/getIpInfo2.php?ip=" /></appSettings>
CONF

cat > "$RUN/nginx.conf" <<CONF
daemon off; user root; worker_processes 1; pid $RUN/nginx.pid; error_log $RUN/error.log;
events { worker_connections 64; }
http {
  include /etc/nginx/mime.types; access_log off; client_max_body_size 50m;
  client_body_temp_path $RUN/body; fastcgi_temp_path $RUN/fastcgi; proxy_temp_path $RUN/proxy;
  uwsgi_temp_path $RUN/uwsgi; scgi_temp_path $RUN/scgi;
  server {
    listen 127.0.0.1:$PORT; root $SITE; index Default.aspx;
    location ~* ^/(db|backup)/ { return 403; }
    location / { fastcgi_pass unix:$RUN/fcgi.sock; include /etc/nginx/fastcgi_params; fastcgi_index Default.aspx;
                 fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; }
  }
}
CONF
fastcgi-mono-server4 --applications=/:"$SITE" --socket=unix:"$RUN/fcgi.sock" --printlog=false &
nginx -c "$RUN/nginx.conf" 2>/dev/null &
echo "BridaNix: http://127.0.0.1:$PORT/"
wait
