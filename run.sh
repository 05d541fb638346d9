#!/usr/bin/env bash
# The site's commands (see README):
#   bash run.sh test                 builds the site and runs the tests
#   bash run.sh start                builds the site and starts it on http://127.0.0.1:8080
#   bash run.sh serve PORT WEBROOT   starts a built web root on 127.0.0.1:PORT (start and the tests use it)
# The site runs under Mono's fastcgi-mono-server4 (on PORT + 1000) behind nginx.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"

install_packages() {
    local missing=() package
    for package in mono-complete mono-fastcgi-server4 nginx-light; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

serve() {
    local port="$1" root run fcgi web
    root="$(cd "$2" && pwd)"
    run="$(mktemp -d)"
    cat > "$run/nginx.conf" <<EOF
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 256; }
http {
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $root;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$((port + 1000));
        }
    }
}
EOF
    fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$((port + 1000)) /logfile="$run/fastcgi.log" &
    fcgi=$!
    nginx -c "$run/nginx.conf" &
    web=$!
    trap 'kill $fcgi $web 2>/dev/null; wait; rm -rf "$run"' EXIT
    trap 'exit 0' TERM INT
    echo "Now is on http://127.0.0.1:$port/"
    wait -n $fcgi $web
}

case "${1:-}" in
    test)
        install_packages
        dotnet test "$here/tests"
        ;;
    start)
        install_packages
        dotnet build "$here/src"
        serve 8080 "$here/src"
        ;;
    serve)
        serve "$2" "$3"
        ;;
    *)
        echo "usage: bash run.sh test | start | serve PORT WEBROOT" >&2
        exit 2
        ;;
esac
