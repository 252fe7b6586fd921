#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb), builds the whole solution and runs every test under Mono,
# inside Xvfb and a loopback-only network namespace. Exits non-zero when a test fails.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
need=()
dpkg -s mono-complete >/dev/null 2>&1 || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v ip >/dev/null || need+=(iproute2)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi
dotnet build Manikin.sln -c Release -nologo -v q -clp:ErrorsOnly
work=$(mktemp -d)
export MONO_REGISTRY_PATH=$work/registry MONO_IOMAP=all ROOT=$root
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd "$work"
set +e
# The two window programs tested in this process (005's and 003's) each run their own window thread:
# each gets a test process of its own, as Mono's Windows Forms keeps one display connection per process.
unshare -rn sh -c '
  ip link set lo up
  ip route add 224.0.0.0/4 dev lo src 127.0.0.1
  ip route add 255.255.255.255/32 dev lo src 127.0.0.1
  status=0
  for part in "-noclass BaseBoardTests -noclass VoiceConfTests" "-class BaseBoardTests" "-class VoiceConfTests"; do
    xvfb-run -a mono "$0" "$ROOT/tests/bin/Release/net48/Tests.dll" -noshadow -parallel none $part || status=1
  done
  exit $status' "$runner" 2>&1 | tee "$work/out.txt"
status=${PIPESTATUS[0]}
awk '/Total:/ {gsub(/[^0-9 ]/, " "); t+=$1; e+=$2; f+=$3; k+=$4; n++} END {print "Tests: " t-e-f-k " passed, " e+f " failed, " k " skipped"; if (n < 3) exit 1}' "$work/out.txt" || status=1
exit $status
