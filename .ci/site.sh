# QuavoTra's site: qt_install, site_assemble [fresh], site_start, site_stop. Sourced from the
# worktree root by .ci/start and .ci/run, with PGPORT set.
# The site is served by fastcgi-mono-server4 behind nginx, both on 127.0.0.1, at the virtual path
# /CIS.MES.Site; QT_SITEPORT picks nginx's port (8080), QT_FCGIPORT the FastCGI server's (site's + 1000).
# Everything lives in .site/<site port>/: root/ (the application's physical root), nginx.conf, logs/,
# pid files; so a run on other ports leaves a started site alone.
SITE_PORT=${QT_SITEPORT:-8080}
SITE=$PWD/.site/$SITE_PORT
FCGI_PORT=${QT_FCGIPORT:-$((SITE_PORT + 1000))}
export QT_SITEURL=http://127.0.0.1:$SITE_PORT/CIS.MES.Site

# What a fresh machine of this kind lacks.
qt_install() {
  local need=()
  command -v mono >/dev/null || need+=(mono-complete)
  [ -x /usr/lib/postgresql/15/bin/initdb ] || need+=(postgresql-15)
  [ -x /usr/sbin/nginx ] || need+=(nginx-light)
  command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
  if [ ${#need[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
  fi
}

# Lays out the built site in $SITE/root; the process XML folder is kept unless "fresh" is given.
site_assemble() {
  local root=$SITE/root d
  [ "${1:-}" = fresh ] && rm -rf "$root/WorkflowFiles"
  rm -rf "$root/bin" "$root/QuavoTra.Web" "$root/Frame"
  mkdir -p "$root/bin" "$root/QuavoTra.Web" "$root/Frame" "$root/WorkflowFiles"
  sed "s/Port=[0-9]*;/Port=$PGPORT;/" 002_QuavoTraWeb/Web.config > "$root/Web.config"
  cp -rn 002_QuavoTraWeb/WorkflowFiles/. "$root/WorkflowFiles/"
  (cd 002_QuavoTraWeb/src && find . -type f ! -name '*.cs' -exec cp --parents {} "$root/QuavoTra.Web/" \;)
  cp stubs/Frame/Login.aspx "$root/Frame/"
  # The web project's output holds every assembly; the stand-in's alone until the web project builds.
  for d in stubs/SqlServerStandIn 002_QuavoTraWeb; do
    [ -d $d/bin/Release ] && cp $d/bin/Release/*.dll "$root/bin/"
  done
  return 0
}

site_start() {
  site_stop
  mkdir -p "$SITE/logs" "$SITE/tmp"
  cat > "$SITE/nginx.conf" <<CONF
worker_processes 1;
pid $SITE/nginx.pid;
error_log $SITE/logs/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $SITE/logs/nginx-access.log;
  client_body_temp_path $SITE/tmp/body;
  fastcgi_temp_path $SITE/tmp/fastcgi;
  proxy_temp_path $SITE/tmp/proxy;
  uwsgi_temp_path $SITE/tmp/uwsgi;
  scgi_temp_path $SITE/tmp/scgi;
  client_max_body_size 50m;
  client_body_buffer_size 50m;
  fastcgi_max_temp_file_size 0;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $SITE/root;
    location /CIS.MES.Site/ {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF
  MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/CIS.MES.Site:"$SITE/root/" \
    /socket=tcp:127.0.0.1:$FCGI_PORT /logfile="$SITE/logs/fastcgi.log" /loglevels=Standard \
    >"$SITE/logs/fastcgi.out" 2>&1 </dev/null &
  echo $! > "$SITE/fastcgi.pid"
  /usr/sbin/nginx -p "$SITE" -c "$SITE/nginx.conf" -e "$SITE/logs/nginx-error.log"
  # The first request compiles the page: wait until the sign-in page answers.
  local i=0
  until [ "$(curl -s -o /dev/null -w '%{http_code}' "$QT_SITEURL/Frame/Login.aspx")" = 200 ]; do
    [ $((i += 1)) -le 120 ] || { echo "the site did not start: see $SITE/logs" >&2; return 1; }
    sleep 1
  done
  echo "QuavoTra: $QT_SITEURL/QuavoTra.Web/Layout/Layout.aspx"
}

site_stop() {
  local f
  for f in "$SITE/nginx.pid" "$SITE/fastcgi.pid"; do
    [ -s "$f" ] && kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
  return 0
}
