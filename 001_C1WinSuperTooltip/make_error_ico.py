#!/usr/bin/env python3
# Writes src/Error.ico: the placeholder error icon (one 16x16, 32-bit, BMP-format entry),
# a red disc with a white exclamation mark on a transparent background.
import os
import struct

SIZE = 16

def pixel(x, y):
    """BGRA of the pixel at x, y (y = 0 is the top row)."""
    cx = cy = (SIZE - 1) / 2.0
    if (x - cx) ** 2 + (y - cy) ** 2 > 7.6 ** 2:
        return (0, 0, 0, 0)
    if x in (7, 8) and (3 <= y <= 9 or 11 <= y <= 12):
        return (255, 255, 255, 255)
    return (0, 0, 204, 255)

rows = [b"".join(bytes(pixel(x, y)) for x in range(SIZE)) for y in range(SIZE)]
xor = b"".join(reversed(rows))                # bottom-up
mask = bytes(4 * SIZE)                        # AND mask: 16 rows of 32 bits, alpha decides
header = struct.pack("<IiiHHIIiiII", 40, SIZE, 2 * SIZE, 1, 32, 0, len(xor) + len(mask), 0, 0, 0, 0)
image = header + xor + mask
icon = struct.pack("<HHH", 0, 1, 1) + struct.pack("<BBBBHHII", SIZE, SIZE, 0, 0, 1, 32, len(image), 22) + image

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "src", "Error.ico"), "wb") as f:
    f.write(icon)
