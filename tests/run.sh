#!/usr/bin/env bash
# The project's test command: builds everything outside any network namespace (restore needs the
# registry), then runs the tests inside the namespace "ccscan" (10.231.0.1/28), whose only peers are
# the test terminal hosts cct1 (10.231.0.2, listening), cct2 (10.231.0.3, listening), cct3
# (10.231.0.4, silent) and cct4 (10.231.0.252, the top of the range, reached by a host route and
# listening on port 2001), so that scans and pings reach nothing else. Needs root, iproute2 and socat.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build CommonClasses.sln -v q -nologo -clp:ErrorsOnly

HOSTS="cct1 cct2 cct3"
PIDS=()
cleanup() {
    for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null || true; done
    for n in ccscan $HOSTS cct4; do ip netns del "$n" 2>/dev/null || true; done
}
trap cleanup EXIT
cleanup

ip netns add ccscan
ip -n ccscan link set lo up
ip -n ccscan link add ccbr type bridge
ip -n ccscan link set ccbr up
ip -n ccscan addr add 10.231.0.1/28 dev ccbr
i=2
for n in $HOSTS; do
    ip netns add "$n"
    ip -n "$n" link set lo up
    ip link add "veth-$n" netns ccscan type veth peer name eth0 netns "$n"
    ip -n "$n" link set eth0 address "02:00:00:00:00:0$i"
    ip -n "$n" addr add "10.231.0.$i/28" dev eth0
    ip -n "$n" link set eth0 up
    ip -n ccscan link set "veth-$n" master ccbr
    ip -n ccscan link set "veth-$n" up
    i=$((i + 1))
done
ip netns add cct4
ip -n cct4 link set lo up
ip link add veth-cct4 netns ccscan type veth peer name eth0 netns cct4
ip -n cct4 link set eth0 address 02:00:00:00:00:fc
ip -n cct4 addr add 10.231.0.252/32 dev eth0
ip -n cct4 link set eth0 up
ip -n cct4 route add 10.231.0.0/28 dev eth0
ip -n ccscan link set veth-cct4 master ccbr
ip -n ccscan link set veth-cct4 up
ip -n ccscan route add 10.231.0.252/32 dev ccbr
ip netns exec cct4 socat TCP-LISTEN:2001,fork,reuseaddr EXEC:cat &
PIDS+=($!)
# The listening terminals echo what they receive on the test protocol port.
for n in cct1 cct2; do
    ip netns exec "$n" socat TCP-LISTEN:2000,fork,reuseaddr EXEC:cat &
    PIDS+=($!)
done

export CC_TEST_NETNS=1
ip netns exec ccscan dotnet test CommonClasses.sln --no-build -nologo "$@"
