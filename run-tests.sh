#!/usr/bin/env bash
# Builds the whole solution and runs every NUnit test assembly under Mono.
set -e
cd "$(dirname "$0")"
dotnet build Weltavex.slnx -nologo -v q
mono ~/.nuget/packages/nunit.consolerunner/3.16.3/tools/nunit3-console.exe --noresult */{,test/}bin/Debug/net48/*.Tests.dll
