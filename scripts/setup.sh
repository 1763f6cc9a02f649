#!/usr/bin/env bash
# Installs what the game needs to build and run here: Debian's Xvfb, Mesa, SDL2, OpenAL and DejaVu
# fonts, and the MonoGame content tool from the tool manifest. Where there is no sound card it
# points ALSA at its null device, so that sound plays silently.
set -euo pipefail
cd "$(dirname "$0")/.."

packages="xvfb xauth libgl1-mesa-dri libsdl2-2.0-0 libopenal1 libasound2 fonts-dejavu-core"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $packages >/dev/null
fi

if ! grep -qs '^ *[0-9]' /proc/asound/cards && [ ! -e /etc/asound.conf ]; then
  echo 'pcm.!default { type null }' > /etc/asound.conf
fi

dotnet tool restore >/dev/null
