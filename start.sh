#!/usr/bin/env bash
# Starts what the payroll component needs on this machine: PostgreSQL 15 with the zentara database
# (db/schema.sql, then the other db/*.sql) and the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433.
# RESET_DB=1 drops and recreates the database first.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all

dotnet build src -c Release -v q -nologo
dotnet build stubs/SqlServer -c Release -v q -nologo

pg_ctlcluster 15 main start 2>/dev/null || true
until su postgres -c "pg_isready -q -h 127.0.0.1"; do sleep 1; done
psql_admin() { su postgres -c "psql -q -v ON_ERROR_STOP=1 $*"; }
if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='zentara'\"")" ]; then
  psql_admin "-c \"CREATE ROLE zentara LOGIN SUPERUSER PASSWORD 'zentara'\""
fi
if [ "${RESET_DB:-}" = 1 ]; then
  pkill -f SqlServerStandIn.exe 2>/dev/null && sleep 1 || true
  psql_admin "-c 'DROP DATABASE IF EXISTS zentara'"
fi
if [ -z "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='zentara'\"")" ]; then
  psql_admin "-c 'CREATE DATABASE zentara OWNER zentara'"
  for f in db/schema.sql $(ls db/*.sql | grep -v db/schema.sql); do
    PGPASSWORD=zentara psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U zentara -d zentara -f "$f"
  done
fi

if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  nohup mono stubs/SqlServer/bin/Release/net48/SqlServerStandIn.exe > /tmp/sqlserver-standin.log 2>&1 3>&- &
  until (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; do sleep 1; done
fi
# --- SMTP stand-in (stubs/Smtp) ---
grep -q " smtp.gmail.com$" /etc/hosts || echo "127.0.0.1 smtp.gmail.com" >> /etc/hosts
smtp_tls=/tmp/smtp-standin
if [ ! -f $smtp_tls/cert.pem ]; then
  mkdir -p $smtp_tls
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=smtp.gmail.com \
    -addext subjectAltName=DNS:smtp.gmail.com -keyout $smtp_tls/key.pem -out $smtp_tls/cert.pem 2>/dev/null
fi
if ! cmp -s $smtp_tls/cert.pem /usr/local/share/ca-certificates/smtp-standin.crt; then
  cp $smtp_tls/cert.pem /usr/local/share/ca-certificates/smtp-standin.crt
  update-ca-certificates >/dev/null 2>&1
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/587) 2>/dev/null; then
  # 3>&-: the stand-in must not keep the lock of a `flock <file> bash tests/run.sh` caller (its fd 3)
  nohup /usr/bin/python3 stubs/Smtp/smtp_standin.py $smtp_tls/cert.pem $smtp_tls/key.pem > /tmp/smtp-standin.log 2>&1 3>&- &
  until (exec 3<>/dev/tcp/127.0.0.1/587) 2>/dev/null; do kill -0 $! || exit 1; sleep 1; done
fi

# --- web start (web/): fastcgi-mono-server4 and nginx ---
# web/ (Web.config, PayrollService.ashx) with the build in web/bin, served by fastcgi-mono-server4 on
# 127.0.0.1:9074 behind nginx on 127.0.0.1:8080; both are restarted on every run (pid files in /tmp/zentara-web).
if [ "${RESET_DB:-}" = 1 ]; then rm -rf web/Uploads/PayrollLog; fi
mkdir -p web/bin web/Uploads/PayrollLog /tmp/zentara-web
cp src/bin/Release/net48/*.dll web/bin/
for p in /tmp/zentara-web/nginx.pid /tmp/zentara-web/fastcgi.pid; do
  pid=$(cat $p 2>/dev/null) || continue
  grep -qa -e fastcgi-mono -e nginx /proc/$pid/cmdline 2>/dev/null && kill $pid && while kill -0 $pid 2>/dev/null; do sleep 0.2; done
  rm -f $p
done
cat > /tmp/zentara-web/nginx.conf <<'NGINX'
pid /tmp/zentara-web/nginx.pid;
error_log /tmp/zentara-web/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path /tmp/zentara-web/body;
  server {
    listen 127.0.0.1:8080;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME $document_root$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_read_timeout 600s;
      fastcgi_pass 127.0.0.1:9074;
    }
  }
}
NGINX
# 3>&-: neither keeps the lock of a `flock <file> bash tests/run.sh` caller (its fd 3)
nohup fastcgi-mono-server4 /applications=/:"$PWD/web/" /socket=tcp:127.0.0.1:9074 > /tmp/zentara-web/fastcgi.log 2>&1 3>&- &
echo $! > /tmp/zentara-web/fastcgi.pid
nginx -c /tmp/zentara-web/nginx.conf 3>&-
until curl -sf -o /dev/null "http://127.0.0.1:8080/PayrollService.ashx?job=TestFunction&param=0"; do kill -0 "$(cat /tmp/zentara-web/fastcgi.pid)"; sleep 1; done

echo "started: PostgreSQL, SQL Server stand-in on 127.0.0.1:1433, web/ on http://127.0.0.1:8080/PayrollService.ashx"
