#!/usr/bin/env bash
# Installs MariaDB (and the test SMTP server, python3-aiosmtpd) when missing, starts it, creates database `sys` and its user, and loads
# src/schema.sql (idempotent: tables are created if missing, the seed is inserted if missing).
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mariadbd >/dev/null 2>&1 || ! /usr/bin/python3 -c "import aiosmtpd" 2>/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server python3-aiosmtpd
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
  for _ in $(seq 1 60); do
    mariadb-admin ping --silent >/dev/null 2>&1 && break
    sleep 1
  done
fi

mariadb -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS sys CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'sys'@'localhost' IDENTIFIED BY 'sys';
CREATE USER IF NOT EXISTS 'sys'@'127.0.0.1' IDENTIFIED BY 'sys';
GRANT ALL PRIVILEGES ON sys.* TO 'sys'@'localhost';
GRANT ALL PRIVILEGES ON sys.* TO 'sys'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL

if [ -f src/schema.sql ]; then
  mariadb -uroot sys < src/schema.sql
fi
