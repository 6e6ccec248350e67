#!/usr/bin/env bash
# Installs (when missing) and starts Debian's MariaDB, then creates the master and institution
# databases, their user and schemas, and the one institution. Safe to run again: data stays,
# unless --fresh is given, which drops both databases first (the tests start from there).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
MASTER_DB=melsafen_master
INST_DB=melsafen_home
DB_USER=melsafen
DB_PW=melsafen

if ! command -v mariadbd >/dev/null; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null
fi

if [ "${1:-}" = --fresh ]; then
  mariadb -e "DROP DATABASE IF EXISTS $MASTER_DB; DROP DATABASE IF EXISTS $INST_DB;"
fi
new=$(mariadb -N -e "SELECT COUNT(*) FROM information_schema.schemata WHERE schema_name = '$INST_DB'")
mariadb -e "CREATE DATABASE IF NOT EXISTS $MASTER_DB CHARACTER SET utf8mb4;
  CREATE DATABASE IF NOT EXISTS $INST_DB CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PW';
  CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PW';
  GRANT ALL ON $MASTER_DB.* TO '$DB_USER'@'localhost', '$DB_USER'@'127.0.0.1';
  GRANT ALL ON $INST_DB.* TO '$DB_USER'@'localhost', '$DB_USER'@'127.0.0.1';"
mariadb "$INST_DB" < "$here/institution.sql"
sed "s/INST_DB/$INST_DB/g" "$here/master.sql" | mariadb "$MASTER_DB"
if [ "$new" = 0 ]; then
  mariadb "$INST_DB" < "$here/data.sql"
  mariadb "$MASTER_DB" -e "INSERT INTO tb_institution (i_name, i_database) VALUES ('示範養護中心', '$INST_DB');
    INSERT INTO tb_dns_location (tb_customer, tb_ip) SELECT i_id, 'http://127.0.0.1:5000' FROM tb_institution WHERE i_database = '$INST_DB';"
fi
