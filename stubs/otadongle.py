#!/usr/bin/env python3
# Stand-in for OtaServer's ZigBee dongle (MT over a serial line) with one OTA client behind it, on the far end of a socat pty pair.
"""The dongle is a router. Until the server sends its first frame it reports itself (OTA_APP_DONGLE_IND)
once a second. It answers UTIL_CALLBACK_SUB_CMD, NLME_NETWORK_DISCOVERY_REQ (with the --pan networks
whose channel is in the mask), OTA_APP_JOIN_REQ (joins a listed PAN: join and dongle indications),
OTA_APP_LEAVE_REQ (leaves: reset and dongle indications), OTA_APP_DISCOVERY_REQ (on a PAN: device and
endpoint indications for the client), OTA_APP_READ_ATTRIBUTE_REQ to the client (one indication per
attribute, values from its command line and download) and SYS_OSAL_NV_READ/WRITE of the block request
delay (NV 0x0098, 2 bytes, first --delay), which is also the client's wait between blocks. The client
answers an image notify addressed to it (or broadcast) with MT_OTA_NEXT_IMG_REQ for its own
manufacturer, image type and version, reads the image with MT_OTA_FILE_READ_REQ blocks (--block bytes,
block request delay ms apart), writes what it received to --out, then sends MT_OTA_STATUS_IND (status 0 when the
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
NV_BLOCK_REQ_DELAY = 0x0098
nv = {NV_BLOCK_REQ_DELAY: bytearray(struct.pack('<H', o.delay))}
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


def attributes():   # OTA cluster attribute id: (ZCL data type, value)
    ver = struct.unpack_from('<I', dl['fid'], 4)[0] if 'data' in dl else 0xFFFFFFFF
    return {0x0001: (0x23, struct.pack('<I', len(dl.get('data', b'')))), 0x0002: (0x23, struct.pack('<I', o.version)),
            0x0003: (0x21, struct.pack('<H', 2)), 0x0004: (0x23, struct.pack('<I', ver)),
            0x0006: (0x30, bytes([1 if 'data' in dl else 0])), 0x0007: (0x21, struct.pack('<H', o.manufacturer)),
            0x0008: (0x21, struct.pack('<H', o.image_type)), 0x0009: (0x21, bytes(nv[NV_BLOCK_REQ_DELAY]))}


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
            send(0x49, 0x00, struct.pack('<BBH', OTA_EP, 0x83, pan))
        dongle_ind()
    elif sub == 0x09 and cmd == 0x04 and data[:2] == bytes([OTA_EP, 0x04]):   # OTA_APP_LEAVE_REQ
        dongle.update(pan=0xFFFE, channel=0, state=STATE_INIT)
        send(0x41, 0x80, bytes([0, 2, 0, 2, 0, 0]))        # SYS_RESET_IND, then it reports itself
        dongle_ind()
    elif sub == 0x09 and cmd == 0x02 and data[:2] == bytes([OTA_EP, 0x02]) and dongle['pan'] != 0xFFFE:   # DISCOVERY
        send(0x49, 0x00, struct.pack('<BBHH', OTA_EP, 0x82, dongle['pan'], o.client))
        send(0x49, 0x00, struct.pack('<BBHHB', OTA_EP, 0x85, dongle['pan'], o.client, CLIENT_EP))
    elif sub == 0x09 and cmd == 0x00 and data[:2] == bytes([OTA_EP, 0x00]):   # OTA_APP_READ_ATTRIBUTE_REQ
        dst, ep, cluster, n = struct.unpack_from('<HBHB', data, 2)
        if dst == o.client and ep == CLIENT_EP:
            for attr in struct.unpack_from('<%dH' % n, data, 8):
                dtype, value = attributes().get(attr, (0x00, b''))
                send(0x49, 0x00, struct.pack('<BBHHHHBBB', OTA_EP, 0x80, dongle['pan'], cluster, o.client, attr,
                                             0x00 if value else 0x86, dtype, len(value)) + value)
    elif typ == 0x21 and cmd in (0x08, 0x09):              # SYS_OSAL_NV_READ / WRITE
        item, offset = struct.unpack_from('<HB', data, 0)
        if item not in nv:
            send(0x61, cmd, b'\x01\x00' if cmd == 0x08 else b'\x01')
        elif cmd == 0x08:
            send(0x61, cmd, bytes([0, len(nv[item]) - offset]) + bytes(nv[item][offset:]))
        else:
            nv[item][offset:offset + data[3]] = data[4:4 + data[3]]
            send(0x61, cmd, b'\x00')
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
            time.sleep(struct.unpack('<H', nv[NV_BLOCK_REQ_DELAY][:2])[0] / 1000.0)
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
