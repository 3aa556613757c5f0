#!/usr/bin/env bash
# start.sh: runs the web application AcsBS (it hosts the WebServer core in-process) on http://127.0.0.1:9527/.
# Builds AcsBS if its bin/ is missing or older than the sources, starts the SQL Server stand-in (stubs/SqlServer,
# 127.0.0.1:14330, schema from SQL/Build), then fastcgi-mono-server4 on 127.0.0.1:9528 behind nginx on 127.0.0.1:9527.
# Stop with Ctrl-C (all three are stopped). Ports: SQL_PORT, FCGI_PORT, WEB_PORT.
set -uo pipefail
cd "$(dirname "$0")"
root=$(pwd)
site=$root/001_AcsBS/src/AcsBS
SQL_PORT=${SQL_PORT:-14330}; FCGI_PORT=${FCGI_PORT:-9528}; WEB_PORT=${WEB_PORT:-9527}
run=${TMPDIR:-/tmp}/acsbs-run; mkdir -p "$run" "$site/Log" "$site/ProjectData/EmpPhoto"   # employee photos (EmpPhoto.SaveEmpPhoto)

if [ ! -f "$site/bin/AcsBS.dll" ] || [ -n "$(find 001_AcsBS/src 009_WebServer/src -name '*.cs' -newer "$site/bin/AcsBS.dll" | head -1)" ]; then
  dotnet build 001_AcsBS/AcsBS.csproj -v q -nologo || exit 1
fi
[ -f stubs/SqlServer/bin/Release/net10.0/SqlServer.dll ] || dotnet build stubs/SqlServer -c Release -v q -nologo || exit 1

pids=()
trap 'for p in "${pids[@]}"; do kill "$p" 2>/dev/null; done' EXIT INT TERM
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll "$SQL_PORT" "$site/SQL/Build" > "$run/sql.log" 2>&1 &
pids+=($!)
for i in $(seq 1 100); do grep -q "listening on" "$run/sql.log" && break; sleep 0.2; done
grep -q "listening on" "$run/sql.log" || { cat "$run/sql.log"; exit 1; }

# ASP.NET runs shadow copies of bin/: the native stand-ins (libkernel32.so, libLEDSender2010.so) are found through LD_LIBRARY_PATH
LD_LIBRARY_PATH="$site/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$FCGI_PORT /printlog=false > "$run/fastcgi.log" 2>&1 &
pids+=($!)

cat > "$run/nginx.conf" <<NGX
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $run/nginx-access.log;
  client_body_temp_path $run/body; fastcgi_temp_path $run/fastcgi; proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi; scgi_temp_path $run/scgi;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$WEB_PORT;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
  }
}
NGX
nginx -c "$run/nginx.conf" -g 'daemon off;' &
pids+=($!)
echo "AcsBS on http://127.0.0.1:$WEB_PORT/ (login admin/123456); logs in $run"
wait
