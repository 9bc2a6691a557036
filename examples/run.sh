#!/usr/bin/env bash
# Starts the SQL Server and SMTP stand-ins on 127.0.0.1, runs the examples against them, stops them.
set -euo pipefail
cd "$(dirname "$0")/.."
for project in stubs/SqlServer/SqlServerStandIn.csproj stubs/SmtpServer/SmtpServer.csproj examples/Examples.csproj; do dotnet build -v q "$project" >/dev/null; done
dotnet run --no-build --project stubs/SqlServer -- 14330 & sql=$!
dotnet run --no-build --project stubs/SmtpServer -- 2525 >/dev/null & smtp=$!
trap 'kill $sql $smtp' EXIT
sleep 3
cd examples && dotnet run --no-build
