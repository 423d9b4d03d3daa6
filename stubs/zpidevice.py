#!/usr/bin/env python3
# Stand-in for a ZPI device (ZPortLib's radio module), over TCP on 127.0.0.1 or on the far end of a socat pty pair.
"""Answers SYS_PING (with its capabilities), the device-info query (its IEEE address, short address,
type and state), SYS_VERSION and SYS_RESET (then a reset indication whose reason follows the reset
type asked for), in the VER2 (MT, FE len cmd0 cmd1 payload FCS, low byte first) frame format or, with
--ver1, in VER1 (02 cmdHi cmdLo len payload FCS, high byte first). Frames of the other format and
unknown commands get no answer. --ind-after S: S seconds after the first request it sends a reset
indication by itself (reason 0, power-up); --mute-after S: S seconds after the first request it stops
answering; --answer-after S: it answers nothing until S seconds after the first request; --noise: each
answer comes after a byte of line noise, and its last byte 50 ms after the rest. Prints one line per frame received. With --tcp it listens on a free port and first prints
"PORT <n>". Usage: zpidevice.py (--tcp | --serial PATH) [--ver1] [--ieee X] [--nwk X]
                    [--type COORDINATOR|ROUTER|END_DEVICE] [--state N] [--caps X] [--version A.B.C]
                    [--ind-after S] [--mute-after S] [--answer-after S] [--noise]"""
import argparse, os, select, socket, struct, sys, time

num = lambda s: int(s, 0)
a = argparse.ArgumentParser()
g = a.add_mutually_exclusive_group(required=True)
g.add_argument('--tcp', action='store_true')
g.add_argument('--serial')
a.add_argument('--ver1', action='store_true')
a.add_argument('--ieee', type=num, default=0x00124B0001020304)
a.add_argument('--nwk', type=num, default=0x0000)
a.add_argument('--type', default='COORDINATOR', choices=['COORDINATOR', 'ROUTER', 'END_DEVICE'])
a.add_argument('--state', type=num, default=9)
a.add_argument('--caps', type=num, default=0x0179)
a.add_argument('--version', default='2.6.1')
a.add_argument('--ind-after', type=float)
a.add_argument('--mute-after', type=float)
a.add_argument('--answer-after', type=float)
a.add_argument('--noise', action='store_true')
o = a.parse_args()
dev_type = {'COORDINATOR': 1, 'ROUTER': 2, 'END_DEVICE': 4}[o.type]
major, minor, maint = (int(x) for x in o.version.split('.'))
e = '>' if o.ver1 else '<'
# command id -> (response id, answer payload built from the request payload)
if o.ver1:
    HDR = 0x02
    answers = {
        0x0007: (0x1007, lambda p: struct.pack('>H', o.caps)),
        0x0014: (0x1014, lambda p: struct.pack('>BQHBBB', 0, o.ieee, o.nwk, dev_type, o.state, 0)),
        0x0008: (0x1008, lambda p: ('Z-Stack %s-ZP' % o.version).encode('ascii')),
        0x0001: (0x1001, lambda p: bytes([1 + p[0], 2, 0, major, minor, maint])),
    }
    IND = 0x1001
else:
    HDR = 0xFE
    answers = {
        0x2101: (0x6101, lambda p: struct.pack('<H', o.caps)),
        0x2700: (0x6700, lambda p: struct.pack('<BQHBBB', 0, o.ieee, o.nwk, dev_type, o.state, 0)),
        0x2102: (0x6102, lambda p: bytes([2, 0, major, minor, maint])),
        0x4100: (0x4180, lambda p: bytes([1 + p[0], 2, 0, major, minor, maint])),
    }
    IND = 0x4180


def frame(cmd, payload):
    body = (struct.pack('>HB', cmd, len(payload)) if o.ver1 else struct.pack('>BH', len(payload), cmd)) + payload
    fcs = 0
    for b in body:
        fcs ^= b
    return bytes([HDR]) + body + bytes([fcs])


def frames(buf):
    """Takes whole frames with a good FCS off the front of buf; returns (list of (cmd, payload), rest)."""
    out = []
    while True:
        i = buf.find(bytes([HDR]))
        if i < 0:
            return out, b''
        buf = buf[i:]
        if len(buf) < 5:
            return out, buf
        n = buf[3] if o.ver1 else buf[1]
        if len(buf) < n + 5:
            return out, buf
        fcs = 0
        for b in buf[1:n + 4]:
            fcs ^= b
        if fcs != buf[n + 4]:
            buf = buf[1:]
            continue
        cmd = struct.unpack('>H', buf[1:3] if o.ver1 else buf[2:4])[0]
        out.append((cmd, buf[4:n + 4]))
        buf = buf[n + 5:]


first = None       # time of the first request
ind_sent = False
conns = {}         # fd -> (write function, receive buffer)
if o.tcp:
    srv = socket.socket()
    srv.bind(('127.0.0.1', 0))
    srv.listen(4)
    print('PORT', srv.getsockname()[1], flush=True)
else:
    fd = os.open(o.serial, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
    conns[fd] = [lambda d: os.write(fd, d), b'', lambda: os.read(fd, 4096)]

while True:
    rd = list(conns) + ([srv] if o.tcp else [])
    r, _, _ = select.select(rd, [], [], 0.1)
    now = time.time()
    muted = first is not None and o.mute_after is not None and now - first >= o.mute_after
    if first is not None and o.ind_after is not None and not ind_sent and now - first >= o.ind_after and not muted:
        ind_sent = True
        for c in conns.values():
            c[0](frame(IND, bytes([0, 2, 0, major, minor, maint])))
    for s in r:
        if o.tcp and s is srv:
            c, _ = srv.accept()
            conns[c.fileno()] = [c.sendall, b'', lambda c=c: c.recv(4096), c]
            continue
        c = conns[s]
        try:
            data = c[2]()
        except (BlockingIOError, InterruptedError):
            continue
        except OSError:
            data = b''
        if not data:
            if o.tcp:
                c[3].close()
                del conns[s]
            continue
        got, c[1] = frames(c[1] + data)
        for cmd, payload in got:
            first = first or now
            quiet = muted or (o.answer_after is not None and now - first < o.answer_after)
            print('RX 0x%04X %s%s' % (cmd, payload.hex(), ' (muted)' if quiet else ''), flush=True)
            if cmd in answers and not quiet:
                rsp, make = answers[cmd]
                out = frame(rsp, make(payload))
                if o.noise:
                    c[0](b'\x00' + out[:-1])
                    time.sleep(0.05)
                    out = out[-1:]
                c[0](out)
