#!/usr/bin/env bash
# Builds ArcMapNav.exe, the stand-ins in stubs/ and the tests.
set -euo pipefail
cd "$(dirname "$0")"
out=stubs/native/bin
mkdir -p "$out/ArcGIS/bin"
gcc -shared -fPIC -o "$out/libgdi32.so" stubs/native/gdi32.c
gcc -shared -fPIC -o "$out/libkernel32.so" stubs/native/kernel32.c -ldl
gcc -shared -fPIC -o "$out/ArcGIS/bin/pe.dll" stubs/native/pe.c -lproj -lm
# The ArcGIS install keys that ProjectionEngineExplorer reads, as Mono keeps its registry.
reg="$out/registry/LocalMachine/software/esri"
mkdir -p "$reg/arcgis" "$reg/desktop10.8"
printf '<values>\n<value name="RealVersion" type="string">10.8.1</value>\n</values>\n' > "$reg/arcgis/values.xml"
printf '<values>\n<value name="InstallDir" type="string">%s</value>\n</values>\n' "$PWD/$out/ArcGIS" > "$reg/desktop10.8/values.xml"
for project in tests/ArcMapNav.Tests.csproj stubs/Host/Host.csproj stubs/NavServer/NavServer.csproj; do
  [ -f "$project" ] && dotnet build -nologo -v q "$project"
done
for dir in tests/bin/Debug/net48 stubs/Host/bin/Debug/net48; do
  [ -d "$dir" ] && cp "$out"/*.so stubs/native/ArcMapNav.exe.config "$dir"/
done
exit 0
