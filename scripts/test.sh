#!/usr/bin/env bash
# The one test command: installs what is missing, starts the stand-ins the tests use, builds
# everything and runs every test under a virtual display.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash stubs/tableau/start.sh
bash stubs/licence/start.sh
bash stubs/update/start.sh
dotnet build TabWeaver.slnx
MONO_IOMAP=all xvfb-run -a dotnet test TabWeaver.slnx --no-build
