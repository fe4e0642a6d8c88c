#!/usr/bin/env bash
# Installs Debian's mariadb-server when it is missing, starts it, creates the database and the user
# of the connection string DefaultConnection in src/appsettings.json, and loads db/schema.sql.
# Run as root; running it again keeps the data.
set -euo pipefail
cd "$(dirname "$0")"

if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start

read -r base usuario clave < <(python3 -c '
import json
cadena = json.load(open("../src/appsettings.json"))["ConnectionStrings"]["DefaultConnection"]
partes = dict(p.split("=", 1) for p in cadena.split(";") if p)
print(partes["Database"], partes["Uid"], partes["Pwd"])')

mariadb -u root <<SQL
CREATE DATABASE IF NOT EXISTS \`$base\`;
CREATE USER IF NOT EXISTS '$usuario'@'%' IDENTIFIED BY '$clave';
GRANT ALL PRIVILEGES ON \`$base\`.* TO '$usuario'@'%';
SQL
mariadb -u root "$base" < schema.sql
