#!/usr/bin/env bash
# Builds every part and runs all the tests on a clean checkout: installs the Debian packages that are
# missing, builds the user32 stand-in and the solution, starts the SQL Server and Equals stand-ins (fresh
# test catalogs), runs the Services, API and installer tests, and stops the stand-ins it started.
set -uo pipefail
cd "$(dirname "$0")"
packages=(postgresql-15 mono-devel xvfb xauth libgdiplus faketime gcc)
missing=(); for p in "${packages[@]}"; do dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p"); done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null || exit 1
fi
mkdir -p stubs/user32/bin && gcc -shared -fPIC -o stubs/user32/bin/libuser32.so stubs/user32/user32.c || exit 1
dotnet build Beltaro.Erp.Equals.slnx -nologo -v q || exit 1

started=()
[ -f var/sqlserver.pid ] && kill -0 "$(cat var/sqlserver.pid)" 2>/dev/null || started+=(stubs/SqlServer/stop)
[ -f var/equalsapi.pid ] && kill -0 "$(cat var/equalsapi.pid)" 2>/dev/null || started+=(stubs/EqualsApi/stop)
trap 'for s in "${started[@]}"; do "$s"; done' EXIT
stubs/SqlServer/start BELTARO BELTARO_SVC_TESTS BELTARO_SVC_COMPAT BELTARO_API_TESTS >/dev/null || exit 1
stubs/EqualsApi/start >/dev/null || exit 1

status=0
# The Services tests run with the clock held at 06:00 of today, the HoraGeracaoCabecalho of appsettings.json
# (monotonic clock and timed waits left real, so the test host's waits keep their length).
FAKETIME_DONT_FAKE_MONOTONIC=1 FAKETIME_FORCE_MONOTONIC_FIX=0 faketime -f "@$(date +%F) 06:00:00" \
  dotnet test tests/Beltaro.Erp.Equals.Services.Tests --no-build -nologo || status=1
dotnet test tests/Beltaro.Erp.Receptor.Vendas.Api.Tests --no-build -nologo || status=1
xvfb-run -a dotnet test tests/Installers.Tests --no-build -nologo || status=1
exit $status
