#!/usr/bin/env python3
"""Writes the app's pilot chart src/Resources/03SPPC1998.kap, a synthetic BSB/KAP raster chart.

No real chart can be shipped, so this one is generated: a Mercator chart of the south-west
Pacific, 1024 x 768 pixels at 0.04 degrees of longitude a pixel (pixel 0,0 at 10S 165E, so it
crosses the 180 meridian), scale 1:7,500,000. The raster: sea in three shades around one round
island, a graticule every 5 degrees, and white margin outside the coverage polygon (the neat
line 16 pixels in, with the south-east corner cut off). Standard library only:

	python3 src/native/make_pilot_kap.py [output.kap]
"""
import math
import os
import struct
import sys

W, H = 1024, 768
LON0, LAT0, STEP = 165.0, -10.0, 0.04
SCALE = 7500000
DEPTH = 3
# Colour indexes of the palette (BSB numbers colours from 1).
MARGIN, DEEP, MID, SHALLOW, LAND, GRID = 1, 2, 3, 4, 5, 6
PALETTE = {MARGIN: (255, 255, 255), DEEP: (120, 170, 220), MID: (160, 200, 235),
	SHALLOW: (200, 225, 245), LAND: (230, 210, 150), GRID: (60, 60, 60)}
ISLAND = (600, 400, 100)	# centre x, y and radius in pixels
BORDER = [(16, 16), (W - 16, 16), (W - 16, H - 200), (W - 200, H - 16), (16, H - 16)]


def merc(lat):
	return math.degrees(math.log(math.tan(math.pi / 4 + math.radians(lat) / 2)))


def pixel_to_ll(x, y):
	lat = math.degrees(math.atan(math.sinh(math.radians(merc(LAT0) - y * STEP))))
	lon = (LON0 + x * STEP + 180) % 360 - 180
	return lat, lon


def ll_to_pixel(lat, lon):
	return ((lon - LON0) % 360) / STEP, (merc(LAT0) - merc(lat)) / STEP


def inside(x, y, poly):
	c = False
	for (x1, y1), (x2, y2) in zip(poly, poly[1:] + poly[:1]):
		if (y1 > y) != (y2 > y) and x < x1 + (y - y1) * (x2 - x1) / (y2 - y1):
			c = not c
	return c


def raster():
	grid_x = {round(ll_to_pixel(LAT0, lon)[0]) for lon in range(165, 210, 5)}
	grid_y = {round(ll_to_pixel(lat, LON0)[1]) for lat in range(-10, -40, -5)}
	cx, cy, r = ISLAND
	rows = []
	for y in range(H):
		row = []
		for x in range(W):
			d = math.hypot(x - cx, y - cy)
			if not inside(x, y, BORDER):
				c = MARGIN
			elif x in grid_x or y in grid_y:
				c = GRID
			else:
				c = LAND if d < r else SHALLOW if d < r + 40 else MID if d < r + 120 else DEEP
			row.append(c)
		rows.append(row)
	return rows


def varint(n, first_bits=7):
	"""Bytes of n: the top bits in the first byte's low first_bits, then 7 bits a byte, each
	byte but the last with its high bit set."""
	k = 0
	while n >> (first_bits + 7 * k):
		k += 1
	out = [n >> (7 * k)] + [(n >> (7 * i)) & 0x7f for i in range(k - 1, -1, -1)]
	return [b | 0x80 if i < k else b for i, b in enumerate(out)]


def encode_row(y, row):
	out = varint(y + 1)
	x = 0
	while x < W:
		n = 1
		while x + n < W and row[x + n] == row[x]:
			n += 1
		run = varint(n - 1, 7 - DEPTH)
		run[0] |= row[x] << (7 - DEPTH)
		out += run
		x += n
	return bytes(out + [0])


def header():
	corners = [(0, 0), (W, 0), (W, H), (0, H), (W // 2, H // 2)]
	lines = ["! Synthetic pilot chart made by src/native/make_pilot_kap.py (not for navigation)",
		"VER/3.0",
		"CED/SE=1,RE=01,ED=03/01/1998",
		"BSB/NA=SOUTH PACIFIC PILOT CHART MARCH 1998",
		"    NU=03SPPC1998,RA=%d,%d,DU=50" % (W, H),
		"KNP/SC=%d,GD=WGS84,PR=MERCATOR,PP=-25.0,PI=UNKNOWN,SP=UNKNOWN,SK=0.0,TA=90.0" % SCALE,
		"    UN=METRES,SD=UNKNOWN,DX=3850.0,DY=3850.0",
		"OST/1",
		"IFM/%d" % DEPTH]
	lines += ["RGB/%d,%d,%d,%d" % ((i,) + PALETTE[i]) for i in sorted(PALETTE)]
	lines += ["REF/%d,%d,%d,%.7f,%.7f" % ((i + 1, x, y) + pixel_to_ll(x, y)) for i, (x, y) in enumerate(corners)]
	lines += ["PLY/%d,%.7f,%.7f" % ((i + 1,) + pixel_to_ll(x, y)) for i, (x, y) in enumerate(BORDER)]
	lines += ["DTM/0.0,0.0"]
	return ("\r\n".join(lines) + "\r\n").encode("ascii") + b"\x1a\x00" + bytes([DEPTH])


def main():
	out = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "Resources", "03SPPC1998.kap")
	data = bytearray(header())
	index = []
	for y, row in enumerate(raster()):
		index.append(len(data))
		data += encode_row(y, row)
	index.append(len(data))	# the last entry points at the index table itself
	data += b"".join(struct.pack(">I", o) for o in index)
	with open(out, "wb") as f:
		f.write(data)


if __name__ == "__main__":
	main()
