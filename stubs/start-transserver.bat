#!/bin/sh
# Stand-in for the TransServer's start script. Starts the server's processes that the service
# watches, each tagged with ELY_ATS_PROCESS_UNIQUE_KEY (ruby.exe and httpd.exe are copies of
# /bin/sleep), with the balancer members from config/k2server.ini, then waits while they run.
cd "$(dirname "$0")"
iniValue() { sed -n "s/^ *$1 *= *\([0-9]*\).*/\1/p" ../config/k2server.ini; }
launch() {
    for copy in $(seq "$3"); do ELY_ATS_PROCESS_UNIQUE_KEY="$1" "./$2" infinity & done
}
port=$(iniValue BalancerMemberStartPort)
launch Kloggr ruby.exe 2
for member in $(seq "$(iniValue BalancerMemberNum)"); do
    launch "Rails $port" ruby.exe 3
    port=$((port + 1))
done
launch Apache httpd.exe 2
wait
