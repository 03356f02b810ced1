#!/bin/sh
# Builds the stand-ins of stubs/ into the folder OUTDIR (see README.md).
set -e
mkdir -p "$1/analyzer"
out=$(cd "$1" && pwd)
cd "$(dirname "$0")"
gcc -shared -fPIC -o "$out/libwin32.so" win32.c -lX11 -lXRes
mcs -nologo -target:library -out:"$out/System.Speech.dll" System.Speech.cs
mcs -nologo -target:library -out:"$out/UIAutomationTypes.dll" UIAutomationTypes.cs
mcs -nologo -target:library -out:"$out/UIAutomationClient.dll" -r:"$out/UIAutomationTypes.dll" UIAutomationClient.cs
mcs -nologo -out:"$out/analyzer/BrailleAnaliz.exe" -r:System.Drawing -r:System.IO.Compression -r:System.Web.Extensions BrailleAnaliz.cs
