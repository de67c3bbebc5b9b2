#!/usr/bin/env bash
# The start command: installs what is missing, starts the stand-ins (Tableau Cloud, licence and
# update services), builds, and runs examples/ExcelHost, which plays Excel and loads the add-in.
# Usage: bash scripts/start.sh [workbook.xml]   (uses the display in DISPLAY, else a virtual one)
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash stubs/tableau/start.sh
bash stubs/licence/start.sh
bash stubs/update/start.sh
dotnet build examples/ExcelHost/ExcelHost.csproj
host=(mono examples/ExcelHost/bin/Debug/net48/ExcelHost.exe "$@")
if [ -n "${DISPLAY:-}" ]; then
    MONO_IOMAP=all "${host[@]}"
else
    MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x800x24" "${host[@]}"
fi
