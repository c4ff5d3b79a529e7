#!/usr/bin/env bash
# The start command: starts the stand-ins with the sample data of stubs/sample, runs the batch
# program once, shows what it recorded, and stops the stand-ins. Run it after the build.
set -eu
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
program=$PWD/TRANSFER_FTP_PATH/bin/Debug/net48
database=/tmp/basra-sample.db
# The share \\tmp\basra_share\reports of the sample config: nothing creates it, and the upload
# account (nobody) must be able to write to it.
mkdir -p /tmp/basra_share/reports
chmod 777 /tmp/basra_share/reports

mono stubs/bin/Debug/net48/Stubs.exe $database stubs/sample/reports stubs/sample/data.sql > /tmp/basra-stubs.log 2>&1 &
stubs=$!
trap 'kill $stubs' EXIT
until grep -q "Stand-ins ready." /tmp/basra-stubs.log; do
    kill -0 $stubs 2>/dev/null || { cat /tmp/basra-stubs.log; exit 1; }
    sleep 0.5
done

(cd "$program" && mono TRANSFER_FTP_PATH.exe)

echo "Share /tmp/basra_share/reports:"; ls -l /tmp/basra_share/reports
echo "ReportFiles $program/ReportFiles:"; ls -l "$program/ReportFiles"
echo "Log: $program/ReliabilityLog_*.log"
echo "Recorded rows ($database):"
sqlite3 -header $database "SELECT * FROM BASRA_REPORTS_FTP_LOG; SELECT * FROM BASARA_RPTCONSOLIDATE_STATUS;"
