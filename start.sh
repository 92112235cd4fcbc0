#!/bin/bash
# Instala lo que falta, compila, prepara la base de datos y sirve el sitio en http://127.0.0.1:8080/
# hasta que se detiene. Con NUEVA_BD=1 la base de datos se crea de nuevo.
set -e
cd "$(dirname "$0")"
RAIZ=$(pwd)
PAQUETES="mono-devel mono-fastcgi-server4 nginx mariadb-server python3-aiosmtpd libmono-microsoft-web-infrastructure1.0-cil"
if ! dpkg -s $PAQUETES >/dev/null 2>&1; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PAQUETES >/dev/null
fi
dotnet build src -nologo -v q
PIDS=""
trap 'kill $PIDS 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM
if ! mariadb-admin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql /run/mysqld
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
    mariadbd --user=mysql --old-mode=NO_NULL_COLLATION_IDS >/dev/null 2>&1 &
    PIDS="$PIDS $!"
    until mariadb-admin ping >/dev/null 2>&1; do sleep 1; done
fi
mariadb -e "SET GLOBAL old_mode='NO_NULL_COLLATION_IDS'"
[ "$NUEVA_BD" = 1 ] && mariadb -e "DROP DATABASE IF EXISTS intercambiacasa" && rm -rf src/Images
if ! mariadb -e "USE intercambiacasa" 2>/dev/null; then
    mariadb -e "CREATE DATABASE intercambiacasa CHARACTER SET utf8mb4;
        CREATE USER IF NOT EXISTS 'intercambiacasa'@'localhost' IDENTIFIED BY 'intercambiacasa';
        CREATE USER IF NOT EXISTS 'intercambiacasa'@'127.0.0.1' IDENTIFIED BY 'intercambiacasa';
        GRANT ALL ON intercambiacasa.* TO 'intercambiacasa'@'localhost';
        GRANT ALL ON intercambiacasa.* TO 'intercambiacasa'@'127.0.0.1';"
    mariadb intercambiacasa < src/App_Data/IntercambiaCasa.sql
fi
mkdir -p run
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox "$RAIZ/correo" &
PIDS="$PIDS $!"
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$RAIZ/src/" /socket=tcp:127.0.0.1:9000 >run/fastcgi.log 2>&1 &
PIDS="$PIDS $!"
cat > run/nginx.conf <<NGINX
daemon off;
pid $RAIZ/run/nginx.pid;
error_log $RAIZ/run/nginx.log;
events {}
http {
    access_log off;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:8080;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $RAIZ/src\$fastcgi_script_name;
        }
    }
}
NGINX
nginx -c "$RAIZ/run/nginx.conf" -p "$RAIZ/run" &
PIDS="$PIDS $!"
until curl -sf -o /dev/null http://127.0.0.1:8080/Usuario/logIn; do sleep 1; done
echo "IntercambiaCasa en http://127.0.0.1:8080/"
wait
