#!/usr/bin/env bash
# Builds Vidola, serves a copy of it on a fresh empty database, runs the tests against it and stops it all.
set -u
cd "$(dirname "$0")"
dotnet build src -nologo -v q || exit 1
SITE=$(mktemp -d)
tar -C src --exclude=./App_Data --exclude=./Videos --exclude=./obj -cf - . | tar -C "$SITE" -xf -
PORT=${TEST_PORT:-8090}
sed -i 's/key="SmtpPort" value="[0-9]*"/key="SmtpPort" value="'$((PORT + 2))'"/' "$SITE/Web.config"
setsid env SITE="$SITE" PORT=$PORT SKIP_BUILD=1 ./run.sh > "$SITE/run.log" 2>&1 &
SERVER=$!
for i in $(seq 120); do curl -s -o /dev/null "http://127.0.0.1:$PORT/" && break; sleep 1; done
VIDOLA_URL="http://127.0.0.1:$PORT/" VIDOLA_DB="$SITE/App_Data/Vidola.db" VIDOLA_MAIL="$SITE/obj/run/mail.log" dotnet test tests -nologo
STATUS=$?
kill -- -$SERVER
wait $SERVER
rm -rf "$SITE"
exit $STATUS
