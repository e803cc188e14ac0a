#!/usr/bin/env bash
# 构建并启动网站：PostgreSQL、fastcgi-mono-server4与nginx，可重复运行
set -e
cd "$(dirname "$0")/.."
root=$PWD
mkdir -p run
dotnet build src/belriMex.csproj -nologo -v q
gcc -shared -fPIC -o stubs/kernel32/libkernel32.so stubs/kernel32/kernel32.c

# 数据库：缺少时创建用户、库与表(用户、库名与src/web.config一致)
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
psql_admin() { runuser -u postgres -- psql -qtAc "$1"; }
[ "$(psql_admin "select 1 from pg_roles where rolname='wxsite'")" = 1 ] || psql_admin "create role wxsite login password 'wxsite'"
[ "$(psql_admin "select 1 from pg_database where datname='wxsite'")" = 1 ] || psql_admin "create database wxsite owner wxsite encoding 'UTF8' template template0"
PGPASSWORD=wxsite PGOPTIONS=--client-min-messages=warning psql -h 127.0.0.1 -U wxsite -d wxsite -q -v ON_ERROR_STOP=1 -f db/schema.sql

# fastcgi-mono-server4：kernel32替身在LD_LIBRARY_PATH上，天气请求经http_proxy到替身
[ -s run/fastcgi.pid ] && kill "$(cat run/fastcgi.pid)" 2>/dev/null && sleep 1
MONO_IOMAP=all LD_LIBRARY_PATH="$root/stubs/kernel32" http_proxy=http://127.0.0.1:8090 \
    nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9089 >run/fastcgi.log 2>&1 &
echo $! >run/fastcgi.pid
if [ -s run/nginx.pid ] && kill -0 "$(cat run/nginx.pid)" 2>/dev/null; then
    nginx -p "$root/" -c deploy/nginx.conf -s reload
else
    nginx -p "$root/" -c deploy/nginx.conf
fi

# 等首个请求编译完页面
for i in $(seq 60); do
    curl -sf "http://127.0.0.1:8089/api.aspx" >/dev/null && break
    sleep 2
done
curl -sf "http://127.0.0.1:8089/api.aspx" >/dev/null || { echo "网站未能启动，见run/fastcgi.log" >&2; exit 1; }
echo "网站已启动：http://127.0.0.1:8089/ ，微信接口地址：http://127.0.0.1:8089/belriMex/wx.aspx"
