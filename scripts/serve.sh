#!/usr/bin/env bash
# Serves the site with everything it needs on this machine, in the foreground, until Ctrl-C:
# the SQL Server stand-in, an SMTP sink, fastcgi-mono-server4 and nginx.
# Usage: scripts/serve.sh SITE_DIR STATE_DIR SITE_PORT SQL_PORT SMTP_PORT FCGI_PORT
set -euo pipefail
repo=$(cd "$(dirname "$0")/.." && pwd)
site=$(cd "$1" && pwd); mkdir -p "$2/tmp"; state=$(cd "$2" && pwd)
port=$3 sqlport=$4 smtpport=$5 fcgiport=$6
export MONO_IOMAP=all

pids=()
stop() { trap - INT TERM EXIT; kill "${pids[@]}" 2>/dev/null || true; wait 2>/dev/null || true; }
trap stop INT TERM EXIT

dotnet "$repo/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" "$sqlport" "$state/HuellasConectadas.db" \
    "$repo/database/HuellasConectadas.sql" > "$state/sqlserver.log" 2>&1 & pids+=($!)
python3 -u -m smtpd -n -c DebuggingServer "127.0.0.1:$smtpport" > "$state/smtp.log" 2>&1 & pids+=($!)
fastcgi-mono-server4 --applications="/:$site" --socket="tcp:127.0.0.1:$fcgiport" > "$state/fastcgi.log" 2>&1 & pids+=($!)

cat > "$state/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $state/nginx.pid;
error_log $state/nginx-error.log;
events { worker_connections 64; }
http {
    include /etc/nginx/mime.types;
    access_log $state/nginx-access.log;
    client_body_temp_path $state/tmp/body;
    fastcgi_temp_path $state/tmp/fastcgi;
    proxy_temp_path $state/tmp/proxy;
    uwsgi_temp_path $state/tmp/uwsgi;
    scgi_temp_path $state/tmp/scgi;
    client_max_body_size 60m;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location ~ ^/(bin|obj)/ { return 404; }
        location = / { return 302 /Inicio.aspx; }
        location / {
            fastcgi_pass 127.0.0.1:$fcgiport;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
nginx -c "$state/nginx.conf" -p "$state" > "$state/nginx.log" 2>&1 & pids+=($!)
echo "Huellas Conectadas: http://127.0.0.1:$port/Inicio.aspx (Ctrl-C stops it)"
wait -n "${pids[@]}"
