#!/usr/bin/env python3
"""Writes the blank placeholder art (plain PNGs, white unless COLOURS names a colour) and silent
sounds under Content/.

Run from anywhere: python3 Content/make_placeholders.py. Output is deterministic, so the
committed files only change when this script does. Sizes follow how the game draws each
texture at its 800x480 design size (a button texture's size is its hit box; world sprites
get their size from the game, 40 pixels per world unit).
"""
import math
import os
import struct
import zlib

ROOT = os.path.dirname(os.path.abspath(__file__))


def png(path, w, h, alpha, rgb=(255, 255, 255)):
    """Writes an RGBA PNG of one colour whose alpha at (x, y) is alpha(x, y) in 0..1."""
    rows = bytearray()
    for y in range(h):
        rows.append(0)
        for x in range(w):
            a = max(0, min(255, int(round(alpha(x, y) * 255))))
            rows += bytes(rgb + (a,))

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)

    data = b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
    data += chunk(b"IDAT", zlib.compress(bytes(rows), 9)) + chunk(b"IEND", b"")
    write(path, data)


def wav(path, seconds, channels):
    """Writes a silent 16-bit 44.1 kHz PCM WAV."""
    rate = 44100
    size = int(rate * seconds) * channels * 2
    header = b"RIFF" + struct.pack("<I", 36 + size) + b"WAVEfmt " + struct.pack(
        "<IHHIIHH", 16, 1, channels, rate, rate * channels * 2, channels * 2, 16)
    write(path, header + b"data" + struct.pack("<I", size) + bytes(size))


def write(path, data):
    full = os.path.join(ROOT, path)
    os.makedirs(os.path.dirname(full), exist_ok=True)
    with open(full, "wb") as f:
        f.write(data)


def supersample(inside):
    """Edge coverage from a 4x4 grid of samples per pixel."""
    return lambda x, y: sum(inside(x + (i + 0.5) / 4, y + (j + 0.5) / 4) for i in range(4) for j in range(4)) / 16


def rect(w, h, opacity=1.0):
    return lambda x, y: opacity


def disc(w, h, opacity=1.0):
    inside = supersample(lambda x, y: ((x - w / 2) / (w / 2)) ** 2 + ((y - h / 2) / (h / 2)) ** 2 <= 1)
    return lambda x, y: inside(x, y) * opacity


def ring(w, h, thickness):
    r = w / 2
    return supersample(lambda x, y: r - thickness <= math.hypot(x - r, y - h / 2) <= r)


def frame(w, h, border):
    return lambda x, y: 1.0 if x < border or y < border or x >= w - border or y >= h - border else 0.0


def spot(w, h):
    """A small highlight disc in the upper left, clear elsewhere."""
    cx, cy, r = w * 0.35, h * 0.3, w * 0.12
    return supersample(lambda x, y: math.hypot(x - cx, y - cy) <= r)


def polygon(w, h, points):
    """Fills a polygon given in pixels around the image centre."""
    pts = [(px + w / 2, py + h / 2) for px, py in points]

    def inside(x, y):
        c = False
        for (x1, y1), (x2, y2) in zip(pts, pts[1:] + pts[:1]):
            if (y1 > y) != (y2 > y) and x < x1 + (y - y1) * (x2 - x1) / (y2 - y1):
                c = not c
        return c
    return supersample(inside)


# The basket's cup, from the collision outline in src/Basket.cs (texture pixels around the centre
# of a 185x224 sprite, which the game draws 4.625 by 5.6 units).
BASKET = [(-87, 24), (-76, 74), (-34, 106), (41, 106), (79, 72), (85, 21)]

TEXTURES = {
    "Textures/Anchor.png": (32, 32, disc),
    "Textures/Ball.png": (128, 128, disc),
    "Textures/Balloon.png": (90, 120, spot),
    "Textures/Basket.png": (185, 224, lambda w, h: polygon(w, h, BASKET)),
    "Textures/Dust.png": (64, 64, disc),
    "Textures/Egg.png": (64, 96, disc),
    "Textures/Heart.png": (64, 64, disc),
    "Textures/IndicatorArrow.png": (64, 64, rect),
    "Textures/IndicatorBody.png": (32, 32, rect),
    "Textures/Light.png": (32, 32, lambda w, h: disc(w, h, 0.4)),
    "Textures/Mask.png": (64, 64, rect),
    "Textures/Mist.png": (64, 64, disc),
    "Textures/Rain.png": (4, 48, rect),
    "Textures/Rope.png": (16, 64, rect),
    "Textures/Selection.png": (128, 128, lambda w, h: ring(w, h, 10)),
    "Textures/Snowflake.png": (32, 32, disc),
    "Textures/Star.png": (64, 64, disc),
    "Textures/TinyBall.png": (32, 32, disc),
    "Textures/Zzz.png": (32, 32, rect),
    "Palette/1.png": (128, 32, rect),
    "Palette/1.Dust.png": (64, 64, disc),
    "Palette/31.png": (64, 64, disc),
    "Splash/Logo_0.png": (400, 200, rect),
    "Tiles/Grass/Ground.png": (64, 64, rect),
    "Tiles/Grass/Surface.png": (64, 16, rect),
    "Levels/Thumbnail.png": (400, 250, rect),
    "Backgrounds/Cloud.png": (128, 64, disc),
    "Backgrounds/Hill.png": (256, 256, disc),
    "Backgrounds/GrassStrip.png": (256, 32, rect),
    "UI/Button.png": (110, 110, rect),
    "UI/ButtonBuy.png": (110, 110, rect),
    "UI/ButtonPlay.png": (140, 140, rect),
    "UI/Dialog.png": (600, 400, rect),
    "UI/LevelBackdrop.png": (400, 250, lambda w, h: frame(w, h, 8)),
    "UI/LevelComplete.png": (400, 80, rect),
    "UI/Locked.png": (400, 250, rect),
    "UI/NewHighscore.png": (160, 60, rect),
    "UI/SelectLevel.png": (400, 80, rect),
    "UI/Seperator.png": (400, 8, rect),
    "UI/logo.png": (320, 160, rect),
}
for icon in ("Back", "Buy", "Credit", "Menu", "Mute", "Play", "Restart", "Sound"):
    TEXTURES["UI/%s.png" % icon] = (56, 56, rect)
for small in ("Rate", "Mail", "Facebook", "Game1", "Game2", "Game3", "Game4", "Game5"):
    TEXTURES["UI/%s.png" % small] = (64, 64, rect)

# Text is drawn on the dialog and the picker's backdrop, so they are darker; the sound button
# shows its state by the colour of its icon.
COLOURS = {
    "UI/Dialog.png": (40, 60, 100),
    "UI/LevelBackdrop.png": (40, 60, 100),
    "UI/Sound.png": (60, 170, 80),
    "UI/Mute.png": (190, 60, 60),
}

SOUNDS = ["Back", "Click", "Coin", "Collide", "Grow", "Highscore", "Score", "Start", "Success", "Wood"]

if __name__ == "__main__":
    for name, (w, h, shape) in sorted(TEXTURES.items()):
        png(name, w, h, shape(w, h), COLOURS.get(name, (255, 255, 255)))
    for name in SOUNDS:
        wav("Audios/%s.wav" % name, 0.05, 1)
    wav("Audios/Ambience.wav", 0.25, 1)
    # The song's vorbis encoder needs stereo 44.1 kHz.
    wav("Audios/bgMusic.wav", 0.5, 2)
