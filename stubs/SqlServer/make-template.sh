#!/bin/bash
# Rebuilds part 015's template libraries (data/templates/*.bak) from its schema script
# data/MediaLibrary.sql: starts the SQL Server stand-in on a spare port, creates an empty
# library database named after the template's logical files, runs the script with the osql
# stand-in and backs the database up under the names the media manager looks for.
#   stubs/SqlServer/make-template.sh <folder with SqlServerStandIn.exe and osql.exe>
set -e
BIN=$(cd "${1:?folder with SqlServerStandIn.exe and osql.exe}" && pwd)
ROOT=$(cd "$(dirname "$0")/../.." && pwd)
DATA="$ROOT/015_SonyRaldaVoMediaMgr/data"
WORK=$(mktemp -d)
PORT=14391
mono "$BIN/SqlServerStandIn.exe" -port $PORT -data "$WORK" > "$WORK/server.log" 2>&1 &
SERVER=$!
trap 'kill $SERVER; rm -rf "$WORK"' EXIT
sleep 2
{
	echo "create database [SonyMediaLib] on (name = N'SonyMediaLib', filename = N'$WORK/SonyMediaLib.mdf') log on (name = N'SonyMediaLib_log', filename = N'$WORK/SonyMediaLib_log.LDF')"
	echo "GO"
	echo "use [SonyMediaLib]"
	echo "GO"
	cat "$DATA/MediaLibrary.sql"
	echo "GO"
	echo "use master"
	echo "GO"
	for t in "Video Empty Media Library" "Audio Empty Media Library"; do
		rm -f "$DATA/templates/$t.en-US.bak"
		echo "backup database [SonyMediaLib] to disk = N'$DATA/templates/$t.en-US.bak' with init"
		echo "GO"
	done
} > "$WORK/make.sql"
mono "$BIN/osql.exe" -S 127.0.0.1,$PORT -U sa -P standin -i "$WORK/make.sql" -b
ls -l "$DATA/templates"
