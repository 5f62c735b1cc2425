#!/bin/bash
# Builds, starts the stand-ins in the background (device, media server, radio directories) and the app in the
# Android host in the foreground; the stand-ins stop when the host ends. Settings: see README.
set -e
cd "$(dirname "$0")"
dotnet build GarneTia.slnx -v q -nologo >&2
export ANDROID_DATA_DIR="${ANDROID_DATA_DIR:-$PWD/android-data}" VTUNER_URL="${VTUNER_URL:-http://127.0.0.1:8481}"
mkdir -p "$ANDROID_DATA_DIR"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
for s in Device MediaServer RadioDirectory; do
  mono stubs/$s/bin/Debug/net48/$s.exe > "$ANDROID_DATA_DIR/$s.log" 2>&1 &
  pids+=($!)
done
sleep 2
mono stubs/AndroidHost/bin/Debug/net48/AndroidHost.exe
