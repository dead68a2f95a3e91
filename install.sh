#!/usr/bin/env bash
# The install step a fresh machine needs: 7zz (Debian's 7zip, which the game server stand-in packs
# the master data with) and the NuGet packages of the solution.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v 7zz >/dev/null; then
    apt-get update -qq && apt-get install -y -qq 7zip >/dev/null
fi
dotnet restore Game.sln
