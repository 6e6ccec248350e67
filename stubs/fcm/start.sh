#!/usr/bin/env bash
# Starts the FCM stand-in in the background on 127.0.0.1:5100, unless it already answers there.
# It logs each message to $FCM_LOG (default /tmp/melsafen-fcm.log).
here=$(cd "$(dirname "$0")" && pwd)
export FCM_LOG=${FCM_LOG:-/tmp/melsafen-fcm.log}
curl -s -o /dev/null http://127.0.0.1:5100/ && exit 0
dotnet build -v q "$here" >/dev/null || exit 1
nohup dotnet "$here/bin/Debug/net10.0/fcm.dll" --urls http://127.0.0.1:5100 >/tmp/melsafen-fcm.out 2>&1 &
for i in $(seq 100); do curl -s -o /dev/null http://127.0.0.1:5100/ && exit 0; sleep 0.2; done
echo "the FCM stand-in did not start" >&2; exit 1
