#!/usr/bin/env bash
# Builds Vidola and serves it on http://127.0.0.1:$PORT/ (default 8080) until stopped, with the mail catcher.
# SITE (default src) is the folder served; SKIP_BUILD=1 skips the build.
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8080}
SITE=$(realpath "${SITE:-src}")
RUN=$SITE/obj/run
[ -n "${SKIP_BUILD:-}" ] || dotnet build src -nologo -v q
mkdir -p "$SITE/App_Data" "$SITE/Videos" "$RUN/tmp"
MAIL_PORT=$(sed -n 's/.*key="SmtpPort" value="\([0-9]*\)".*/\1/p' "$SITE/Web.config")

cat > "$RUN/nginx.conf" <<CONF
user root;
daemon off;
pid $RUN/nginx.pid;
events {}
http {
    access_log off;
    client_max_body_size 1g;
    client_body_temp_path $RUN/tmp/body;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    proxy_temp_path $RUN/tmp/proxy;
    uwsgi_temp_path $RUN/tmp/uwsgi;
    scgi_temp_path $RUN/tmp/scgi;
    server {
        listen 127.0.0.1:$PORT;
        location ~ ^/(App_Data|bin|obj)/ {
            return 404;
        }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $SITE\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((PORT + 1));
        }
    }
}
CONF

trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 -u -m smtpd -n -c DebuggingServer "127.0.0.1:$MAIL_PORT" > "$RUN/mail.log" 2>&1 &
fastcgi-mono-server4 "/applications=/:$SITE/" "/socket=tcp:127.0.0.1:$((PORT + 1))" > "$RUN/fastcgi.log" 2>&1 &
nginx -e "$RUN/error.log" -c "$RUN/nginx.conf" &
echo "Vidola: http://127.0.0.1:$PORT/ (mail caught in $RUN/mail.log)"
wait
