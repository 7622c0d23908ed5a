#!/usr/bin/env bash
# Starts BiomarkerDesktop here: builds when needed, starts PostgreSQL and the stand-ins, prepares
# the kiosk's working folder (run/kiosco: the emulated C:\DORROLOR, the reader and camera folders)
# and runs the program, under Xvfb when there is no display. The stand-ins stop when the program
# has ended, after any restart it made.
set -u
cd "$(dirname "$0")"
source stubs/servicios.sh

EXE="$ROOT/src/bin/Release/net48/BiomarkerDesktop.exe"
KIOSCO="$ROOT/run/kiosco"
export BIOMARKER_KIOSCO="$KIOSCO"   # where the PowerShell stand-in starts a restarted copy

# The program, then any copy that the PowerShell stand-in restarts after a settings change.
ejecutar() {
  (cd "$KIOSCO" && mono "$EXE")
  sleep 3
  while pgrep -f "mono $EXE" >/dev/null || pgrep -f "stubs/powershell/powershell.exe" >/dev/null; do
    sleep 2
  done
}

if [ "${1:-}" = "--ejecutar" ]; then
  ejecutar
  exit 0
fi

instalar_paquetes || exit 1
if [ ! -f "$EXE" ] || [ ! -f build/mono.config ]; then
  compilar || exit 1
fi
trap detener_servicios EXIT
iniciar_servicios || exit 1
exportar_entorno

# C:\DORROLOR\BD_Biomarker is a folder and a file name in the working folder: both spellings
# (the literal one and the one Mono maps with MONO_IOMAP) lead to the same place.
mkdir -p "$KIOSCO/C:/DORROLOR/BD_Biomarker" "$KIOSCO/lector" "$KIOSCO/camara"
(cd "$KIOSCO" &&
  ln -sfn 'C:/DORROLOR' 'C:\DORROLOR' &&
  ln -sfn 'C:/DORROLOR/BD_Biomarker' 'C:\DORROLOR\BD_Biomarker' &&
  ln -sfn 'C:/DORROLOR/BD_Biomarker/BiomarkerLocal.db' 'C:\DORROLOR\BD_Biomarker\BiomarkerLocal.db')
echo "Huellas: copie una imagen en $KIOSCO/lector. Rostro: copie una foto en $KIOSCO/camara."

if [ -n "${DISPLAY:-}" ]; then
  ejecutar
else
  xvfb-run -a -s "-screen 0 1280x800x24" "$0" --ejecutar
fi
