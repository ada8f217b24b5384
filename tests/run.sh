#!/usr/bin/env bash
# The test command: starts PostgreSQL and the host site (stubs/Site/start.sh), then runs the tests under Mono.
set -euo pipefail
repo=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all
cp "$repo/stubs/Site/web.config" "$repo/.run/site/web.config" 2>/dev/null || true
bash "$repo/stubs/Site/start.sh"
dotnet test "$repo/tests/Fusion.EncryptedUserProfile.Tests" -nologo
