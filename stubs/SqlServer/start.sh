#!/usr/bin/env bash
# Starts PostgreSQL with the Feed database (FeedReader/Feed.sql) and the SQL Server stand-in
# on 127.0.0.1,${SQLSERVER_PORT:-1433}, each unless it already runs. Needs root and Debian's postgresql.
set -e
cd "$(dirname "$0")"
PORT=${SQLSERVER_PORT:-1433}
POSTGRES="Host=127.0.0.1;Username=feed;Password=feed;Database=Feed"
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
if ! runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'Feed'" | grep -q 1; then
  runuser -u postgres -- psql -qc "CREATE ROLE feed LOGIN PASSWORD 'feed'" -c 'CREATE DATABASE "Feed" OWNER feed'
  PGPASSWORD=feed psql -q -h 127.0.0.1 -U feed -d Feed -v ON_ERROR_STOP=1 -f ../../FeedReader/Feed.sql
fi
if ! (echo >/dev/tcp/127.0.0.1/$PORT) 2>/dev/null; then
  dotnet build -nologo -v q
  nohup dotnet bin/Debug/net10.0/SqlServer.dll "$PORT" "$POSTGRES" >/tmp/sqlserver-stand-in.log 2>&1 &
  for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/$PORT) 2>/dev/null && break; sleep 0.2; done
fi
