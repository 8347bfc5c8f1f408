#!/bin/bash
# Builds every project and runs all tests, starting the servers the tests need when they are not
# running: MariaDB (with the test user and database), the online service stand-in (with its
# certificate and host names) and, without a display, Xvfb for the Norvelor window's tests.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all

if ! mysqladmin ping >/dev/null 2>&1; then
    service mariadb start >/dev/null || (mysqld_safe >/dev/null 2>&1 &)
    for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot -e "CREATE DATABASE IF NOT EXISTS norvelor_test;
  CREATE USER IF NOT EXISTS 'norvelor'@'localhost' IDENTIFIED BY 'norvelor';
  CREATE USER IF NOT EXISTS 'norvelor'@'127.0.0.1' IDENTIFIED BY 'norvelor';
  GRANT ALL ON norvelor_test.* TO 'norvelor'@'localhost';
  GRANT ALL ON norvelor_test.* TO 'norvelor'@'127.0.0.1';"
stubs/Directory/slapd.sh

bash stubs/OnlineService/make-cert.sh
if ! curl -s -o /dev/null http://127.0.0.1:8070/; then
    nohup python3 stubs/OnlineService/server.py > /tmp/norvelor-online.log 2>&1 &
    sleep 1
fi

if [ -z "${DISPLAY:-}" ]; then
    pgrep -f "Xvfb :99" >/dev/null || (nohup Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &)
    export DISPLAY=:99
    sleep 1
fi

dotnet build Norvelor.slnx
dotnet test tests/Tests.csproj --no-build
