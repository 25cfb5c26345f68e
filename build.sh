#!/usr/bin/env bash
# Builds everything into the launcher folder bin/ (assemblies, native stand-ins, module
# cabinets, the installed platform module), then runs the tests.
#   bash build.sh            build and test
#   bash build.sh --no-test  build only
set -euo pipefail
cd "$(dirname "$0")"
top=$PWD
export MONO_IOMAP=all
version=4.7.0

mkdir -p bin build/modules build/update
gcc -shared -fPIC -o bin/libkernel32.so stubs/kernel32/kernel32.c
gcc -shared -fPIC -o bin/libSetupapi.so stubs/setupapi/Setupapi.c -lmspack

for p in CalviRio/CalviRio.csproj NordaTor/NordaTor.csproj DbAdmin/DbAdmin.csproj \
         stubs/PtCoreServer/PtCoreServer.csproj stubs/PtPlatformClient/PtPlatformClient.csproj \
         stubs/PtCoreAgent/PtCoreAgent.csproj stubs/PlatformInstaller/PlatformInstaller.csproj \
         examples/NordaTorExample/NordaTorExample.csproj examples/DbAdminExample/DbAdminExample.csproj \
         tests/Tests.csproj; do
  dotnet build -nologo -v q "$p"
done
# A newer CalviRioDll, as a platform would hand it out in a cabinet (the update jobs' tests).
dotnet build -nologo -v q CalviRioDll/CalviRioDll.csproj -c Update -p:Version=4.7.1 -p:OutputPath="$top/build/update/"

# The platform's cabinets and its installation (stubs/PlatformInstaller).
(cd build/modules && gcab -c -n agent.cab PtCoreAgent.dll PtPlatformClient.dll && gcab -c -n viewer.cab PtPlatformClient.dll)
LD_PRELOAD="$top/bin/libkernel32.so" mono bin/PlatformInstaller.exe "$version" build/modules bin tests/bin

[ "${1:-}" = "--no-test" ] && exit 0
LD_PRELOAD="$top/bin/libkernel32.so" xvfb-run -a dotnet test --no-build -nologo tests/Tests.csproj
