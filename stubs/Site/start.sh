#!/usr/bin/env bash
# Starts the host site, the stand-in of the DNN platform: PostgreSQL, the build, the site laid out as DNN installs
# the module, its database (created with schema and seed when absent), fastcgi-mono-server4 and nginx on 127.0.0.1:8080.
set -euo pipefail
repo=$(cd "$(dirname "$0")/../.." && pwd)
run="$repo/.run"; site="$run/site"; module="$site/DesktopModules/Fusion.EncryptedUserProfile"
export MONO_IOMAP=all PGPASSWORD=fusion

pg_lsclusters -h | while read -r version cluster _; do pg_ctlcluster "$version" "$cluster" start 2>/dev/null || true; done
until pg_isready -q -h 127.0.0.1; do sleep 1; done
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'fusion_eup'\"" | grep -q 1; then
    su postgres -c "psql -qc \"DO \\\$\\\$ BEGIN CREATE ROLE fusion LOGIN PASSWORD 'fusion'; EXCEPTION WHEN duplicate_object THEN END \\\$\\\$\""
    su postgres -c "createdb -O fusion fusion_eup"
    psql -qX -h 127.0.0.1 -U fusion -d fusion_eup -v ON_ERROR_STOP=1 -f "$repo/stubs/Site/host.sql"
fi
psql -qX -h 127.0.0.1 -U fusion -d fusion_eup -v ON_ERROR_STOP=1 -f "$repo/src/Schema.PostgreSQL.sql"

dotnet build "$repo/src/Fusion.EncryptedUserProfile.csproj" -nologo -v q -o "$run/build"
mkdir -p "$site/bin" "$site/App_Data" "$module"
cp "$run"/build/*.dll "$site/bin/"
cp -r "$run/build/Views" "$run/build/Schema.PostgreSQL.sql" "$module/"
cp "$repo"/stubs/Site/{Global.asax,Default.aspx,Users.aspx} "$site/"
[ -f "$site/web.config" ] || cp "$repo/stubs/Site/web.config" "$site/"

[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
pkill -f "fastcgi-mono-server4.exe /applications=/:$site" || true
sleep 1
(cd "$site" && nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 >> "$run/site.log" 2>&1 &)
sed "s#RUN#$run#g; s#SITE#$site#g" "$repo/stubs/Site/nginx.conf" > "$run/nginx.conf"
nginx -c "$run/nginx.conf"
for i in $(seq 1 120); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx && { echo "site: http://127.0.0.1:8080/Default.aspx"; exit 0; }
    sleep 2
done
echo "site did not start; see $run/site.log" >&2; exit 1
