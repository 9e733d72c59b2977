#!/usr/bin/env bash
# Installs MariaDB where it is missing, starts it, gives root the password that
# IM.DB/src/Database.cs connects with and loads IM.DB/schema.sql into its database.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
service mariadb start
# The socket login stays, so this script runs again on a machine where it ran before.
mariadb -uroot -e "ALTER USER root@localhost IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('<password>')"
mariadb -uroot mysql < IM.DB/schema.sql
