#!/bin/bash
# The start, with the server stand-in: builds, starts the server on 127.0.0.1, points the engine
# stand-in's hosts at it, runs the game's start-up until it enters the menu, then stops the server.
# Saved data goes to $UNITY_PERSISTENT_DATA_PATH (default: ./PersistentData), so a second run is a
# second launch on the same device.
set -euo pipefail
cd "$(dirname "$0")/.."
PORT="${PORT:-5080}"
dotnet build -v q -nologo example/Example.csproj
dotnet build -v q -nologo stubs/GameServer/GameServer.csproj
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll --port "$PORT" --resources src/Assets/Resources --quiet &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for _ in $(seq 50); do
    (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
    sleep 0.2
done
LOCAL="127.0.0.1:$PORT"
export UNITY_HOST_MAP="quiz-backend.example=$LOCAL;ads.example=$LOCAL;launch.example=$LOCAL;api.allopass.com=$LOCAL;8.8.8.8=$LOCAL"
export UNITY_PERSISTENT_DATA_PATH="${UNITY_PERSISTENT_DATA_PATH:-$PWD/PersistentData}"
dotnet example/bin/Debug/net10.0/Example.dll "$@"
