# Reinicia BiomarkerDesktop: espera a que termine el proceso indicado y vuelve a abrir el ejecutable.
# $PID es una variable automática de PowerShell, por eso -pid llega como alias de $ProcesoId.
param(
    [Parameter(Mandatory = $true)][string]$exe,
    [Parameter(Mandatory = $true)][Alias('pid')][int]$ProcesoId
)

try { Wait-Process -Id $ProcesoId -ErrorAction SilentlyContinue } catch { }

Start-Process -FilePath $exe -WorkingDirectory (Split-Path -Parent $exe)
