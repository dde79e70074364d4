#!/usr/bin/env bash
# Builds the whole suite and runs its tests: installs what is missing from Debian's packages, starts
# PostgreSQL, creates the suite's database from the shipped schema, and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash setup.sh
dotnet build WTSuite.slnx -nologo -v q
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/Suite.Tests/Suite.Tests.csproj --no-build --nologo
