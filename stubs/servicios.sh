# Shared by test.sh and start.sh (source it): installs, builds, starts and stops the stand-ins
# for the outside world: the central SQL Server (PostgreSQL behind the T-SQL front), the
# face-recognition service, the internet, PowerShell and the Windows file-DSN support.
# Functions: instalar_paquetes, compilar, iniciar_servicios, exportar_entorno, detener_servicios.

ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
PG_VER=${PG_VER:-15}
PAQUETES="mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb xauth unixodbc odbc-postgresql postgresql fonts-crosextra-carlito"
STANDINS_PID=
PG_INICIADO=

# Debian packages, installed only when one is missing; psqlodbc registered in odbcinst.ini.
instalar_paquetes() {
  local faltan=
  for p in $PAQUETES; do
    dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'install ok installed' || faltan="$faltan $p"
  done
  if [ -n "$faltan" ]; then
    echo "Instalando:$faltan"
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $PAQUETES || return 1
  fi
  if ! grep -q '^\[PostgreSQL Unicode\]' /etc/odbcinst.ini 2>/dev/null; then
    printf '\n[PostgreSQL Unicode]\nDescription=PostgreSQL ODBC driver (Unicode version)\nDriver=psqlodbcw.so\nSetup=libodbcpsqlS.so\n' >> /etc/odbcinst.ini
  fi
}

# The solution (Release), the file-DSN bridge build/libodbcfiledsn.so and build/mono.config.
compilar() {
  (cd "$ROOT" && dotnet build BiomarkerDesktop.sln -c Release -nologo -v q) || return 1
  mkdir -p "$ROOT/build"
  gcc -shared -fPIC -o "$ROOT/build/libodbcfiledsn.so" "$ROOT/stubs/odbc/filedsn.c" -l:libodbc.so.2 || return 1
  sed "s#</configuration>#\t<dllmap dll=\"libodbc.so.2\" target=\"$ROOT/build/libodbcfiledsn.so\" os=\"!windows\"/>\n</configuration>#" \
    /etc/mono/config > "$ROOT/build/mono.config"
}

# Variables the program and the tests run with.
exportar_entorno() {
  export MONO_IOMAP=all
  export MONO_ENV_OPTIONS="--config $ROOT/build/mono.config"
  export http_proxy=http://127.0.0.1:3128
  export no_proxy=127.0.0.1,localhost   # Mono's HttpClient would send the face service calls to the proxy
  export PATH="$ROOT/stubs/powershell:$PATH"
}

_puerto_abierto() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# PostgreSQL (when down) with setup.sql applied to $BASE_CENTRAL (default biomarker), then
# StandIns, waiting for its three ports.
# StandIns keeps its face enrolments in $STANDINS_DATA (default run/standins) and logs to run/standins.log.
iniciar_servicios() {
  if ! pg_lsclusters -h 2>/dev/null | grep -q "^$PG_VER main"; then
    pg_createcluster "$PG_VER" main || return 1
  fi
  if ! pg_ctlcluster "$PG_VER" main status >/dev/null 2>&1; then
    pg_ctlcluster "$PG_VER" main start || return 1
    PG_INICIADO=1
  fi
  for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 1; done
  (cd / && runuser -u postgres -- psql -q -X -p 5432 -v db="${BASE_CENTRAL:-biomarker}") < "$ROOT/stubs/sqlserver/setup.sql" || return 1

  local clave datos
  clave=$(grep -o '<add[^>]*key="ApiKey"[^>]*>' "$ROOT/src/App.config" | sed 's/.*value="\([^"]*\)".*/\1/')
  [ -n "$clave" ] || { echo "No ApiKey in src/App.config" >&2; return 1; }
  datos=${STANDINS_DATA:-$ROOT/run/standins}
  mkdir -p "$datos" "$ROOT/run"
  for p in 1433 8765 3128; do
    _puerto_abierto $p && { echo "Port $p is already in use" >&2; return 1; }
  done
  (cd "$ROOT/run" && exec mono "$ROOT/stubs/StandIns/bin/Release/net48/StandIns.exe" --api-key "$clave" --data "$datos" \
     > "$ROOT/run/standins.log" 2>&1 < /dev/null) &
  STANDINS_PID=$!
  for _ in $(seq 60); do
    _puerto_abierto 1433 && _puerto_abierto 8765 && _puerto_abierto 3128 && return 0
    kill -0 "$STANDINS_PID" 2>/dev/null || break
    sleep 0.5
  done
  echo "StandIns did not start:" >&2; cat "$ROOT/run/standins.log" >&2
  return 1
}

# Stops what iniciar_servicios started: StandIns, and PostgreSQL only if it was down before.
detener_servicios() {
  if [ -n "$STANDINS_PID" ]; then
    kill "$STANDINS_PID" 2>/dev/null
    wait "$STANDINS_PID" 2>/dev/null
    STANDINS_PID=
  fi
  if [ -n "$PG_INICIADO" ]; then
    pg_ctlcluster "$PG_VER" main stop
    PG_INICIADO=
  fi
}
