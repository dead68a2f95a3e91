#!/usr/bin/env bash
# The install step a fresh machine needs: the NuGet packages of the solution.
set -euo pipefail
cd "$(dirname "$0")"
dotnet restore Game.sln
