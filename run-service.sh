#!/bin/bash
# Lays out an install folder ROOT as on Windows from the build, config/ and stubs/, then runs the
# service in it under mono-service. Files named after ROOT are laid into ROOT/bin last.
# Stop: kill $(cat ROOT/service.lock). Event log: ROOT/eventlog/Application/*.log
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(mkdir -p "$1/bin" "$1/config" "$1/k2dashboard/lib" && cd "$1" && pwd)
# BaseDirectory is ROOT/bin with no trailing separator, so "..\config" is read as ROOT/bin..\config.
ln -sfn . "$root/bin.."
cp "$here"/src/bin/Debug/net48/TransServerService.exe "$here"/stubs/*.bat "$here"/stubs/*.config "$root/bin/"
for file in "${@:2}"; do cp "$file" "$root/bin/"; done
cp /bin/sleep "$root/bin/ruby.exe"
cp /bin/sleep "$root/bin/httpd.exe"
cp "$here/config/k2server.ini" "$root/config/"
gcc -shared -fPIC -o "$root/bin/libadvapi32.so" "$here/stubs/advapi32.c"
gcc -shared -fPIC -o "$root/bin/libkernel32.so" "$here/stubs/kernel32.c"
mcs -nologo -out:"$root/k2dashboard/lib/EnvironmentVariableTool.exe" "$here/stubs/EnvironmentVariableTool.cs"
mcs -nologo -target:library -out:"$root/bin/System.Management.dll" "$here/stubs/System.Management.cs"
chmod +x "$root"/bin/*.bat
export MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$root/eventlog
exec mono-service --no-daemon -d:"$root/bin" -l:"$root/service.lock" "$root/bin/TransServerService.exe"
