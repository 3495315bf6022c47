#!/usr/bin/env bash
# Starts the softphone stand-in and the example host that loads the BroadSoft part.
#   ./start.sh            both, in a tmux session with two panes (softphone above, host below)
#   ./start.sh softphone  only the softphone stand-in, in this terminal
#   ./start.sh host       only the example host (under Xvfb), in this terminal
# The part's log goes to $LOG_FILE (default /tmp/broadsoft-part.log).
set -e
here="$(cd "$(dirname "$0")" && pwd)"
root="$here/.."
# The part's fixed softphone address is localhost.ucclient.net:5505; point that name at this machine.
grep -q '^127\.0\.0\.1[[:space:]]\+localhost\.ucclient\.net' /etc/hosts || echo '127.0.0.1 localhost.ucclient.net' >> /etc/hosts
export LOG_FILE="${LOG_FILE:-/tmp/broadsoft-part.log}"
softphone="$root/stubs/BroadSoft/SoftphoneStandIn/bin/Debug/net48/SoftphoneStandIn.exe"
host="$here/ExampleHost/bin/Debug/net48/ExampleHost.exe"
case "${1:-both}" in
  softphone) exec mono "$softphone" ;;
  host) exec xvfb-run -a mono "$host" ;;
  both)
    dotnet build "$root/stubs/BroadSoft/SoftphoneStandIn/SoftphoneStandIn.csproj" -v q -nologo
    dotnet build "$here/ExampleHost/ExampleHost.csproj" -v q -nologo
    tmux new-session -d -s broadsoft "bash '$here/start.sh' softphone"
    sleep 2
    tmux split-window -v -t broadsoft "bash '$here/start.sh' host"
    exec tmux attach -t broadsoft ;;
esac
