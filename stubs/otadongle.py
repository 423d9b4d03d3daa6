#!/usr/bin/env python3
# Stand-in for OtaServer's ZigBee dongle (MT over a serial line) with one OTA client behind it, on the far end of a socat pty pair.
"""The dongle is a router. Until the server sends its first frame it reports itself (OTA_APP_DONGLE_IND)
once a second. It answers UTIL_CALLBACK_SUB_CMD, NLME_NETWORK_DISCOVERY_REQ (with the --pan networks
whose channel is in the mask) and OTA_APP_JOIN_REQ (joins a listed PAN and reports it). The client
answers an image notify addressed to it (or broadcast) with MT_OTA_NEXT_IMG_REQ for its own
manufacturer, image type and version, reads the image with MT_OTA_FILE_READ_REQ blocks (--block bytes,
--delay ms apart), writes what it received to --out, then sends MT_OTA_STATUS_IND (status 0 when the
OTA header's magic number, image size, manufacturer and type match what it received, else 0x96).
Prints one line per frame received.
Usage: otadongle.py PORT --manufacturer M --image-type T --version V --out FILE
                        [--pan PAN:CHANNEL ...] [--client ADDR] [--block N] [--delay MS]"""
import argparse, os, struct, sys, time

a = argparse.ArgumentParser()
a.add_argument('port')
a.add_argument('--manufacturer', type=lambda s: int(s, 0), required=True)
a.add_argument('--image-type', type=lambda s: int(s, 0), required=True)
a.add_argument('--version', type=lambda s: int(s, 0), required=True)
a.add_argument('--out', required=True)
a.add_argument('--pan', action='append', default=[])
a.add_argument('--client', type=lambda s: int(s, 0), default=0x796F)
a.add_argument('--block', type=int, default=64)
a.add_argument('--delay', type=int, default=100)   # ms the client waits between block requests
o = a.parse_args()
pans = [tuple(int(x, 16 if i == 0 else 10) for i, x in enumerate(p.split(':'))) for p in o.pan]

OTA_EP, CLIENT_EP, DONGLE_ADDR = 0x14, 0x08, 0x0001
STATE_INIT, STATE_ROUTER, TYPE_ROUTER = 1, 7, 1
dongle = {'pan': 0xFFFE, 'channel': 0, 'state': STATE_INIT}
dl = {}          # the client's download: fileId bytes, size, received data
fd = os.open(o.port, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)


def send(typ, cmd, data):
    body = bytes([len(data), typ, cmd]) + data
    fcs = 0
    for b in body:
        fcs ^= b
    os.write(fd, b'\xfe' + body + bytes([fcs]))


def dongle_ind():
    send(0x49, 0x00, struct.pack('<BBBHHBBB', OTA_EP, 0x8A, TYPE_ROUTER, dongle['pan'], DONGLE_ADDR, OTA_EP,
                                 dongle['channel'], dongle['state']))


def client_addr():
    return struct.pack('<BHBH', 2, o.client, CLIENT_EP, dongle['pan'])


def read_next():
    want = min(o.block, dl['size'] - len(dl['data']))
    send(0x4A, 0x00, dl['fid'] + client_addr() + struct.pack('<IB', len(dl['data']), want))


def finish():
    data = bytes(dl.pop('data'))
    with open(o.out, 'wb') as f:
        f.write(data)
    ok = len(data) >= 56 and struct.unpack_from('<I', data, 0)[0] == 0x0BEEF11E \
        and struct.unpack_from('<HH', data, 10) == (o.manufacturer, o.image_type) \
        and struct.unpack_from('<I', data, 52)[0] == len(data)
    status = 0x00 if ok else 0x96
    print('download complete: %d bytes, status 0x%02X' % (len(data), status), flush=True)
    send(0x4A, 0x82, struct.pack('<HHBBB', dongle['pan'], o.client, 0, status, 0))


def skip_addr(data, i):   # afAddrType: mode, address (2 or 8 bytes), endpoint, pan
    return i + 1 + (8 if data[i] == 3 else 2 if data[i] == 2 else 0) + 3


def handle(typ, cmd, data):
    sub = typ & 0x1F
    if sub == 0x07 and cmd == 0x06:                        # UTIL_CALLBACK_SUB_CMD
        send(0x67, 0x06, b'\x00')
    elif sub == 0x03 and cmd == 0x09:                      # NLME_NETWORK_DISCOVERY_REQ
        mask = struct.unpack_from('<I', data, 0)[0]
        found = [p for p in pans if mask & (1 << p[1])]
        send(0x63, 0x09, bytes([0x00 if mask & 0x07FFF800 else 0x02]))
        time.sleep(0.5)
        send(0x43, 0x89, bytes([len(found)]) + b''.join(struct.pack('<HBBBBBBB', p, c, 15, 15, 1, 1, 2, 2)
                                                         for p, c in found))
    elif sub == 0x09 and cmd == 0x03 and data[:2] == bytes([OTA_EP, 0x03]):   # OTA_APP_JOIN_REQ
        pan, ch = struct.unpack_from('<HB', data, 2)
        if (pan, ch) in pans:
            dongle.update(pan=pan, channel=ch, state=STATE_ROUTER)
        dongle_ind()
    elif sub == 0x09 and cmd == 0x01 and data[:2] == bytes([OTA_EP, 0x01]):   # OTA_APP_IMAGE_NOTIFY_REQ
        dst, ep, ptype, jitter, manuf, itype, ver = struct.unpack_from('<HBBBHHI', data, 2)
        if (dst in (o.client, 0xFFFC, 0xFFFD, 0xFFFE, 0xFFFF) and ep in (CLIENT_EP, 0xFF)
                and not (ptype >= 1 and manuf not in (o.manufacturer, 0xFFFF))
                and not (ptype >= 2 and itype not in (o.image_type, 0xFFFF))
                and not (ptype >= 3 and ver == o.version)):
            ieee = struct.pack('<Q', 0x00124B0000000000 | o.client)
            send(0x4A, 0x01, struct.pack('<HHI', o.manufacturer, o.image_type, o.version) + client_addr()
                 + struct.pack('<BH', 0, 0) + ieee)
    elif sub == 0x0A and cmd == 0x81:                      # MT_OTA_NEXT_IMG_RSP
        i = skip_addr(data, 8)
        if data[i] == 0x00 and struct.unpack_from('<HH', data, 0) == (o.manufacturer, o.image_type):
            dl.update(fid=data[:8], size=struct.unpack_from('<I', data, i + 2)[0], data=bytearray())
            read_next()
    elif sub == 0x0A and cmd == 0x80 and 'data' in dl:     # MT_OTA_FILE_READ_RSP
        i = skip_addr(data, 8)
        status, offset, n = struct.unpack_from('<BIB', data, i)
        if status != 0x00 or offset != len(dl['data']):
            print('download stopped: status 0x%02X offset %d' % (status, offset), flush=True)
            dl.clear()
            return
        dl['data'] += data[i + 6:i + 6 + n]
        if len(dl['data']) < dl['size']:
            time.sleep(o.delay / 1000.0)
            read_next()
        else:
            finish()


buf = bytearray()
heard = False
last = 0.0
while True:
    if not heard and time.time() - last >= 1.0:
        dongle_ind()
        last = time.time()
    try:
        chunk = os.read(fd, 512)
    except BlockingIOError:
        time.sleep(0.02)
        continue
    buf += chunk
    while buf:
        if buf[0] != 0xFE:
            del buf[0]
            continue
        if len(buf) < 5 or len(buf) < buf[1] + 5:
            break
        n = buf[1]
        frame = bytes(buf[1:n + 5])
        del buf[:n + 5]
        fcs = 0
        for b in frame[:-1]:
            fcs ^= b
        if fcs != frame[-1]:
            print('bad fcs', frame.hex(), flush=True)
            continue
        heard = True
        print('rx %02X %02X %s' % (frame[1], frame[2], frame[3:-1].hex()), flush=True)
        handle(frame[1], frame[2], frame[3:-1])
