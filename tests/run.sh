#!/usr/bin/env bash
# Builds everything and runs all tests. Without AWS_ENDPOINT_URL it starts the AWS stand-in (moto) on a
# free local port for the run and stops it afterwards.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ReadinessTool.slnx
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-testing} AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-testing}
export AWS_DEFAULT_REGION=eu-west-1 AWS_REGION=eu-west-1
if [ -z "${AWS_ENDPOINT_URL:-}" ]; then
  port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
  python3 -m moto.server -H 127.0.0.1 -p "$port" >/tmp/moto-tests.log 2>&1 &
  trap "kill $! 2>/dev/null" EXIT
  export AWS_ENDPOINT_URL=http://127.0.0.1:$port
  for _ in $(seq 50); do curl -s "$AWS_ENDPOINT_URL" >/dev/null && break; sleep 0.2; done
fi
log=$(mktemp)
dotnet test tests/ReadinessTool.Tests.csproj --no-build "$@" | tee "$log"
# The plain closing line: N passed, N failed.
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$log" | tail -1
