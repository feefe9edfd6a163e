#!/usr/bin/env bash
# Builds the whole solution, brings up PostgreSQL and the SQL Server stand-in when they are not
# running, and runs every NUnit test assembly under Mono, one assembly at a time.
set -e
cd "$(dirname "$0")"
dotnet build Weltavex.slnx -nologo -v q
bash stubs/SqlServer/start.sh
mono ~/.nuget/packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe --noresult --agents=1 */{,test/}bin/Debug/net48/*.Tests.dll
