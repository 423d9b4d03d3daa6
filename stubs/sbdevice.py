#!/usr/bin/env python3
# Stand-in for a device's serial bootloader (SerialBootTool's target), on the far end of a socat pty pair.
"""Answers MT-framed bootloader commands (FE len type cmd data fcs) on a serial line:
HANDSHAKE as bootloader rev 0 or rev 1 (CC2538 or other), WRITE into its flash (0xFF elsewhere),
READ back what the flash holds, ENABLE, and CRYPT (then READ returns the flash image XOR 0xA5, ending
with a non-zero status). TGT_BOOTLOAD frames and the raw BLE force-boot (01 83 FE 00) are counted.
Prints READY once the port is open, then one line per frame received; keeps its flash in --flash FILE (read at start, written on change).
Usage: sbdevice.py PORT [--rev 0|1] [--cc2538] [--max-data N] [--flash FILE] [--corrupt OFFSET]
                         [--fail CMD] [--mute CMD]      (CMD: HANDSHAKE WRITE READ ENABLE CRYPT)"""
import argparse, hashlib, os, struct, sys

NAMES = {0x01: 'WRITE', 0x02: 'READ', 0x03: 'ENABLE', 0x04: 'HANDSHAKE', 0x10: 'TGT_BOOTLOAD', 0x20: 'CRYPT'}
FORCE_BOOT = b'\x01\x83\xfe\x00'
CC2538_BASE = 0x00200000
SB_ENCRYPT_SUCCESS = 11

a = argparse.ArgumentParser()
a.add_argument('port')
a.add_argument('--rev', type=int, default=0)
a.add_argument('--cc2538', action='store_true')
a.add_argument('--max-data', type=int, default=128)
a.add_argument('--flash')
a.add_argument('--corrupt', type=int)
a.add_argument('--fail', action='append', default=[])
a.add_argument('--mute', action='append', default=[])
o = a.parse_args()

flash = bytearray(b'\xff' * 0x80000)
if o.flash and os.path.exists(o.flash):
    data = open(o.flash, 'rb').read()
    flash[:len(data)] = data
counts = {}
crypt = False
fd = os.open(o.port, os.O_RDWR | os.O_NOCTTY)
print('READY', flush=True)


def save():
    if o.flash:
        with open(o.flash, 'wb') as f:
            f.write(flash.rstrip(b'\xff'))


def reply(cmd, data):
    body = bytes([len(data), 0x4D, cmd | 0x80]) + data
    fcs = 0
    for b in body:
        fcs ^= b
    os.write(fd, b'\xfe' + body + bytes([fcs]))


def byte_addr(addr):
    # rev 0 and rev 1 (other) address flash by 32-bit word; a CC2538 by absolute byte address.
    return addr - CC2538_BASE if (o.rev and o.cc2538) else addr * 4


def handle(cmd, data):
    global crypt
    name = NAMES.get(cmd, '0x%02X' % cmd)
    counts[name] = counts.get(name, 0) + 1
    print(name, counts[name], *([data.hex()] if data else []), flush=True)
    if name == 'TGT_BOOTLOAD' or name in o.mute or cmd not in NAMES:
        return
    status = bytes([1 if name in o.fail else 0])
    if status != b'\x00':
        reply(cmd, status)
    elif name == 'HANDSHAKE':
        crypt = False
        extra = struct.pack('<IBII', 1, 1 if o.cc2538 else 0, o.max_data, 2048) if o.rev else b''
        reply(cmd, status + extra)
    elif name == 'WRITE':
        alen = 2 if o.rev == 0 else 8
        addr = struct.unpack('<H', data[:2])[0] if o.rev == 0 else struct.unpack('<I', data[:4])[0]
        start = byte_addr(addr)
        flash[start:start + len(data) - alen] = data[alen:]
        if o.corrupt is not None and start <= o.corrupt < start + len(data) - alen:
            flash[o.corrupt] ^= 0x01
        save()
        reply(cmd, status)
    elif name == 'READ':
        if o.rev == 0:
            addr, n = struct.unpack('<H', data[:2])[0], 64
        else:
            addr, n = struct.unpack('<II', data[:8])
        start = byte_addr(addr)
        block = bytes(flash[start:start + n])
        if crypt:
            end = (len(flash.rstrip(b'\xff')) + 63) // 64 * 64
            if start >= end:
                reply(cmd, bytes([SB_ENCRYPT_SUCCESS]))
                return
            block = bytes(b ^ 0xA5 for b in block)
        head = struct.pack('<H', addr) if o.rev == 0 else struct.pack('<II', addr, n)
        reply(cmd, status + head + block)
    elif name == 'ENABLE':
        reply(cmd, status)
    elif name == 'CRYPT':
        crypt = True
        reply(cmd, status + hashlib.md5(flash.rstrip(b'\xff')).digest())


buf = b''
while True:
    try:
        chunk = os.read(fd, 4096)
    except OSError:
        chunk = b''
    if not chunk:
        sys.exit(0)
    buf += chunk
    while buf:
        if buf.startswith(FORCE_BOOT):
            counts['FORCE_BOOT'] = counts.get('FORCE_BOOT', 0) + 1
            print('FORCE_BOOT', counts['FORCE_BOOT'], flush=True)
            buf = buf[4:]
        elif FORCE_BOOT.startswith(buf):
            break
        elif buf[0] != 0xFE:
            buf = buf[1:]
        elif len(buf) < 5 or len(buf) < buf[1] + 5:
            break
        else:
            n = buf[1]
            frame, buf = buf[1:n + 5], buf[n + 5:]
            fcs = 0
            for b in frame[:-1]:
                fcs ^= b
            if fcs == frame[-1] and frame[1] == 0x4D:  # SYS_BOOT requests only
                handle(frame[2], frame[3:-1])
