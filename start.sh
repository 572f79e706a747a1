#!/bin/bash
# Builds, starts the bus server stand-in in the background and the emulator with the app pointed at
# it; then type touches, one per line. Optional argument: the app's storage folder.
set -e
cd "$(dirname "$0")"
dotnet build SuzhouBus.slnx -nologo -v q -clp:ErrorsOnly >&2
exec 3< <(exec mono stubs/BusServer/bin/Debug/net48/BusServer.exe 0)
server=$!
trap 'kill $server' EXIT
read -r port <&3
http_proxy=http://127.0.0.1:$port mono stubs/WindowsPhone/bin/Debug/net48/Microsoft.Phone.exe src/SuzhouBus/bin/Debug/net48/SuzhouBus.dll "$@"
