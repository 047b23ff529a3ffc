# The private PostgreSQL cluster of QuavoTra's runs: db_start, db_load NAME, db_stop.
# PGPORT picks the port; the cluster lives in a temporary folder of that port.
PGBIN=/usr/lib/postgresql/15/bin
PGDATA=/tmp/quavotra-pg-$PGPORT
db_run() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
db_start() {
  if [ ! -s "$PGDATA/PG_VERSION" ]; then
    mkdir -p "$PGDATA" && chown "$( [ "$(id -u)" = 0 ] && echo postgres || id -un)" "$PGDATA"
    db_run "$PGBIN/initdb" -D "$PGDATA" -U postgres -A trust -E UTF8 >/dev/null
  fi
  db_run "$PGBIN/pg_ctl" -D "$PGDATA" status >/dev/null 2>&1 ||
    db_run "$PGBIN/pg_ctl" -D "$PGDATA" -w -l "$PGDATA/log" -o "-h 127.0.0.1 -p $PGPORT -k $PGDATA" start >/dev/null
}
db_load() {
  PGOPTIONS=--client-min-messages=warning psql -q -h 127.0.0.1 -p "$PGPORT" -U postgres -d postgres -c "drop database if exists $1" -c "create database $1" >/dev/null
  for f in sql/*.sql stubs/CIS.MES.Core/MES.sql; do PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PGPORT" -U postgres -d "$1" -f "$f" >/dev/null; done
}
db_stop() { db_run "$PGBIN/pg_ctl" -D "$PGDATA" -m fast stop >/dev/null 2>&1 || true; }
