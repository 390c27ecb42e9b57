#!/usr/bin/env python3
"""STAND-IN for the WaveShare and MurphyUK USB-CAN adapters, which are not here.

    python3 stubs/can_adapter.py waveshare|murphyuk

Makes a pseudo-terminal and prints its path (set it as the port in COMs setup), prints each frame
that the program sends (checksum checked, decoded) and sends each line typed on its input,
IDHEX B0 B1 ..., as one frame in that adapter's format:
  waveshare, 20 bytes: AA 55, 1 (data), 2 (extended), 1, identifier least significant byte first,
    length, 8 data bytes, 0, low 8 bits of the sum of bytes 2 to 18;
  murphyuk, 15 bytes: AA, identifier most significant byte first, length, 8 data bytes,
    low 8 bits of the sum of bytes 1 to 13."""
import os
import pty
import select
import sys
import tty

KIND = sys.argv[1] if len(sys.argv) > 1 else ''
if KIND not in ('waveshare', 'murphyuk'):
    sys.exit('usage: can_adapter.py waveshare|murphyuk')
SIZE = 20 if KIND == 'waveshare' else 15


def encode(line):
    fields = line.split()
    ident = int(fields[0], 16)
    data = bytes(int(field, 16) for field in fields[1:9])
    padded = data.ljust(8, b'\0')
    if KIND == 'waveshare':
        body = bytes([1, 2, 1]) + ident.to_bytes(4, 'little') + bytes([len(data)]) + padded + b'\0'
        return b'\xaa\x55' + body + bytes([sum(body) & 255])
    body = ident.to_bytes(4, 'big') + bytes([len(data)]) + padded
    return b'\xaa' + body + bytes([sum(body) & 255])


def decode(frame):
    if KIND == 'waveshare':
        good = frame[1] == 0x55 and sum(frame[2:19]) & 255 == frame[19]
        if frame[2] == 2:
            text = 'setup: byte 3 = %d, byte 4 = %d' % (frame[3], frame[4])
        else:
            text = 'frame: ID %08X data %s' % (int.from_bytes(frame[5:9], 'little'), frame[10:10 + frame[9]].hex(' '))
    else:
        good = sum(frame[1:14]) & 255 == frame[14]
        text = 'frame: ID %08X data %s' % (int.from_bytes(frame[1:5], 'big'), frame[6:6 + frame[5]].hex(' '))
    return text if good else 'checksum error: ' + frame.hex(' ')


# The adapter keeps the terminal's other end open too, so that the line and what waits on it
# outlive the program's closing and reopening of the port.
master, slave = pty.openpty()
tty.setraw(slave)
print(os.ttyname(slave), flush=True)
received, typed = b'', b''
while True:
    ready = select.select([master, 0], [], [])[0]
    if master in ready:
        received += os.read(master, 4096)
        received = received[received.find(b'\xaa'):] if b'\xaa' in received else b''
        while len(received) >= SIZE:
            print(decode(received[:SIZE]), flush=True)
            received = received[SIZE:]
    if 0 in ready:
        chunk = os.read(0, 4096)
        if not chunk:
            break
        typed += chunk
        while b'\n' in typed:
            line, typed = typed.split(b'\n', 1)
            try:
                if line.strip():
                    os.write(master, encode(line.decode()))
            except ValueError:
                print('not a frame: IDHEX B0 B1 ...', flush=True)
