#!/usr/bin/env bash
# Stand-in builder for the vendors' native libraries: builds FaceGateApi and libFaceSDK with gcc into the folder given
# (default: stubs/native/out), under the file names .NET probes on Linux for DllImport("FaceGateApi.dll") and
# DllImport("YMDll\\libFaceSDK.dll"): the name plus ".so", the backslash being an ordinary file-name character there.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here/out}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/FaceGateApi.dll.so" "$here/FaceGateApi.c" -lpthread
gcc -shared -fPIC -O2 -Wall -o "$out/YMDll\\libFaceSDK.dll.so" "$here/libFaceSDK.c"
echo "built into $out"
