#!/usr/bin/env bash
# Brings up the measurement database, then builds and runs all tests.
set -euo pipefail
cd "$(dirname "$0")/.."
bash 002_BigDataServerLib/sql/setup.sh
dotnet test BigData.sln
