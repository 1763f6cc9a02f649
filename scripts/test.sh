#!/usr/bin/env bash
# Installs what the build and the tests need (Debian packages, the content tool), builds the game,
# its stand-ins and its content, and runs the tests under Xvfb at the phone's 800x480.
set -euo pipefail
cd "$(dirname "$0")/.."

scripts/setup.sh
xvfb-run -a -s "-screen 0 800x480x24" dotnet test tests/BubblesGame.Tests "$@"
