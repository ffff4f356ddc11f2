#!/bin/sh
# The test command: builds every project, then runs all tests under mono, as the programs run,
# in a network namespace that has only loopback and with Xvfb for the UIO tool's window. The UIO
# tool's tests run without MONO_IOMAP, as the tool is started; the others with it. Prints the
# runners' summaries, each failure again and "N passed, N failed"; exits non-zero on a failure.
set -e
cd "$(dirname "$0")/.."
dotnet build Backend.sln -nologo -v q
XUNIT=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
REGISTRY=$(mktemp -d)
unshare -n bash -c '
  set -o pipefail
  ip link set lo up && ip link set lo multicast on && ip route add 224.0.0.0/4 dev lo
  cd tests/bin
  status=0
  MONO_IOMAP=all MONO_REGISTRY_PATH='"$REGISTRY"' XDG_CONFIG_HOME='"$REGISTRY"' xvfb-run -a mono '"$XUNIT"' Backend.Tests.dll -noshadow -noappdomain -nonamespace Backend.Tests.UIOTool "$@" | tee ../proxy.out || status=1
  MONO_REGISTRY_PATH='"$REGISTRY"' xvfb-run -a mono '"$XUNIT"' Backend.Tests.dll -noshadow -noappdomain -namespace Backend.Tests.UIOTool "$@" | tee ../tool.out || status=1
  grep -h -A 12 "\[FAIL\]" ../proxy.out ../tool.out || true
  cat ../proxy.out ../tool.out | sed -n "s/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p" |
    awk "{t+=\$1; f+=\$2+\$3; s+=\$4} END {printf \"%d passed, %d failed, %d skipped\n\", t-f-s, f, s; exit (f > 0 || t == 0)}" || status=1
  exit $status
' bash "$@"
