#!/usr/bin/env bash
# Builds the program and starts it from ./run with the ERP web server stand-in on 127.0.0.1:ERP_PORT
# (8080 when unset) and the browser-engine stand-in. Without a DISPLAY it runs under xvfb-run -a.
set -e
cd "$(dirname "$0")"
port=${ERP_PORT:-8080}
dotnet build src/ErpWebClient.csproj -v q -nologo
dotnet build stubs/ErpServer/ErpServer.csproj -v q -nologo
mkdir -p run && cd run
[ -f Pocket_ERP_web.ini.txt ] || printf '%s\n' "MAINURL1=http://127.0.0.1:$port/erp/index.php" \
	"MAINURL2=http://127.0.0.1:$port/erp/list.php?SESSIONID=s1&DELTA=2&TEXTID=7&PCL=true" \
	"MAINURL3=http://127.0.0.1:$port/erp/orders.php" "MAINURL4=" "URLNO=0" > Pocket_ERP_web.ini.txt
mono ../stubs/ErpServer/bin/Debug/net48/ErpServer.exe "$port" &
trap "kill $!" EXIT
for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
export MONO_IOMAP=all MONO_BROWSER_ENGINE=webkit MONO_WINFORMS_XIM_STYLE=disabled
$([ -n "$DISPLAY" ] || echo xvfb-run -a) mono ../src/bin/Debug/net48/ErpWebClient.exe
