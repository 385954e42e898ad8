#!/usr/bin/env bash
# Builds and starts the site on http://127.0.0.1:8080 with its data in .run/ (Ctrl-C stops everything).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build HuellasConectadas.slnx -v q -nologo
exec scripts/serve.sh src/Site .run 8080 14330 2525 9000
