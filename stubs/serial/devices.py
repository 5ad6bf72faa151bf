"""Stand-ins for the payment devices that 004's SerialPortHelper drives, each on a pseudo-terminal
behind a COMn link and, while it runs, announced with its USB VID/PID and port in the WMI
stand-in's device file (WMI_DEVICES_FILE, default wmi-devices.txt). Run in bin/, where it uses
libKaifa.so (the native Kaifa stand-in) for 3DES and KCVs:
    python3 ../stubs/serial/devices.py kiosk=COM5 kaifa=COM6 pax=COM7
kiosk  USB 1234:0101, the iMFAST kiosk's card reader. Frames STX 02 LEN(4) CMD DATA CRC ETX,
       answers STX status LEN(4) DATA CRC ETX: 30 swipe (track 1|track 2); 31 EMV read for the
       amount in DATA (tags 5A 57 9F02 9F36 9F26, hex); 32 EMV completion with the host's answer
       in DATA (8A 3030 approves: 9F27 40, a TC; else 9F27 00, an AAC).
kaifa  USB 0483:5740, the Kaifa PIN pad. Frames STX CMD(2) LEN(2) DATA CRC, answers
       STX result(2) LEN(2) DATA CRC: B601 load a key in clear (the byte after it: 1 TPK, 2 TDK);
       B602/B603 PIN/OTP block: ISO 9564 format 0 of the PIN/OTP typed and the PAN in DATA, under
       the TPK; B604 load the DTMK; B605 load the TMK from a TR-31 block (version A, zero KBPK);
       B606 3DES under key slot 1, the zero transport key (mode byte 1 encrypt, 0 decrypt). Key
       loads answer the key's KCV.
pax    USB 0525:A4A7, the PAX terminal. Frames STX 02 LEN(2) CMD DATA CRC ETX, answers
       STX status LEN(2) DATA CRC ETX: 10 its serial number.
CRCs are CRC16-CCITT (XMODEM), high byte first. A frame with a wrong CRC gets an error answer
(status 1 / result 0001, no data); DEVICE_NOISE=1 spoils every frame received, as line noise
would. The card and what is typed come from the environment: CARD_TRACK1, CARD_TRACK2, PIN, OTP,
PAX_SERIAL.
"""
import atexit, ctypes, hashlib, os, signal, sys, threading
from ptypeer import open_link

STX, ETX = 2, 3
TRACK2 = os.environ.get('CARD_TRACK2', '6521600000000011=30122200000000000000')
TRACK1 = os.environ.get('CARD_TRACK1', 'B6521600000000011^KUMAR/ASHA^30122200000000000000')
PIN, OTP = os.environ.get('PIN', '2468'), os.environ.get('OTP', '135790')
PAX_SERIAL = os.environ.get('PAX_SERIAL', '1850123456')
NOISE = os.environ.get('DEVICE_NOISE') == '1'
USB = {'kiosk': ('1234', '0101', 'iMFAST kiosk card reader'), 'kaifa': ('0483', '5740', 'Kaifa PIN pad'),
       'pax': ('0525', 'A4A7', 'PAX terminal')}
kaifa = ctypes.CDLL(os.path.abspath('libKaifa.so'))
keys = {'slot1': bytes(16)}
atc = [0]


def crc(data):
    reg = 0
    for b in data:
        reg ^= b << 8
        for _ in range(8):
            reg = ((reg << 1) ^ 0x1021 if reg & 0x8000 else reg << 1) & 0xFFFF
    return reg.to_bytes(2, 'big')


def ecb(key, data, encrypt=True):
    out = ctypes.create_string_buffer(len(data))
    kaifa.sdk_3des_ecb(data, len(data), key, out, 1 if encrypt else 0)
    return out.raw


def xor(a, b):
    return bytes(x ^ y for x, y in zip(a, b))


def kcv(key):
    out = ctypes.create_string_buffer(3)
    kaifa.KCV_calc(out, key, len(key))
    return out.raw


def tr31(block):
    """The key of a TR-31 version A block under the zero KBPK, None when its MAC is wrong."""
    header, enc, mac = block[:16], bytes.fromhex(block[16:-8].decode()), block[-8:].decode()
    chain = bytes(8)
    for i in range(0, len(header + enc), 8):
        chain = ecb(bytes([0x4D] * 16), xor(chain, (header + enc)[i:i + 8]))
    if chain[:4].hex().upper() != mac:
        return None
    field, prev = b'', header[:8]
    for i in range(0, len(enc), 8):
        field += xor(ecb(bytes([0x45] * 16), enc[i:i + 8], False), prev)
        prev = enc[i:i + 8]
    return field[2:2 + int.from_bytes(field[:2], 'big') // 8]


def pin_block(entry, pan):
    block = bytes.fromhex(('0%X%s' % (len(entry), entry)).ljust(16, 'F'))
    return ecb(keys[1], xor(block, bytes.fromhex(pan[-13:-1].rjust(16, '0'))))


def bcd(digits):
    return digits + 'F' * (len(digits) % 2)


def kiosk_answer(cmd, data):
    pan, expiry = TRACK2.split('=')[0], TRACK2.split('=')[1][:4]
    if cmd == 0x30:
        return 0, (TRACK1 + '|' + TRACK2).encode()
    if cmd == 0x31 and data.replace(b'.', b'').isdigit():
        atc[0] += 1
        arqc = hashlib.sha256(pan.encode() + data + bytes([atc[0]])).hexdigest()[:16].upper()
        track = bcd(pan + 'D' + expiry + TRACK2.split('=')[1][4:])
        tlv = '5A%02X%s57%02X%s9F0206%s9F3602%04X9F2608%s' % (
            len(bcd(pan)) // 2, bcd(pan), len(track) // 2, track, data.replace(b'.', b'').decode().zfill(12), atc[0], arqc)
        return 0, tlv.encode()
    if cmd == 0x32:
        cid = '40' if b'8A023030' in data.upper() else '00'
        return 0, ('9F2701%s9F2608%s' % (cid, hashlib.sha256(data).hexdigest()[:16].upper())).encode()
    return 1, b'unknown command'


def kaifa_answer(cmd, data):
    if cmd in (0xB601, 0xB604):
        key = data[4:4 + data[3]]
        keys[data[4 + data[3]] if cmd == 0xB601 else 'DTMK'] = key
        return 0, kcv(key)
    if cmd in (0xB602, 0xB603) and 1 in keys:
        pan = data[5:].split(b'\0')[0].decode()
        return 0, pin_block(PIN if cmd == 0xB602 else OTP[:data[2]], pan)
    if cmd == 0xB605:
        key = tr31(data)
        if key is None:
            return 3, b''
        keys['TMK'] = key
        return 0, kcv(key)
    if cmd == 0xB606 and 'slot%d' % data[0] in keys:
        return 0, bytes([data[0]]) + ecb(keys['slot%d' % data[0]], data[2:], data[1] == 1)
    return 2, b''


def serve(kind, port):
    buf = b''
    while True:
        buf += os.read(port, 4096)
        buf = buf[buf.find(bytes([STX])):] if STX in buf else b''
        head = {'kiosk': 6, 'kaifa': 5, 'pax': 4}[kind]
        if len(buf) < head:
            continue
        size = int.from_bytes(buf[head - (2 if kind != 'kiosk' else 4):head], 'big')
        end = head + size + 2
        if len(buf) < end + (kind != 'kaifa'):
            continue
        frame, buf = buf[:end], buf[end + (kind != 'kaifa'):]
        body = frame[1:head + size]
        good = crc(body) == frame[-2:] and not NOISE
        if kind == 'kaifa':
            cmd, data = int.from_bytes(body[:2], 'big'), body[4:]
            try:
                result, out = kaifa_answer(cmd, data) if good else (1, b'')
            except (ValueError, IndexError):  # a block or key it cannot read
                result, out = 2, b''
            reply = result.to_bytes(2, 'big') + len(out).to_bytes(2, 'big') + out
            os.write(port, bytes([STX]) + reply + crc(reply))
        else:
            cmd, data = body[head - 1], body[head:]
            status, out = (kiosk_answer(cmd, data) if kind == 'kiosk' else (0, PAX_SERIAL.encode()) if cmd == 0x10
                           else (1, b'unknown command')) if good else (1, b'CRC error')
            reply = bytes([status]) + len(out).to_bytes(4 if kind == 'kiosk' else 2, 'big') + out
            os.write(port, bytes([STX]) + reply + crc(reply) + bytes([ETX]))
        sys.stdout.write('%s <- %02X %s -> %s\n' % (kind, cmd, 'good' if good else 'bad CRC', out.hex().upper() if kind == 'kaifa' else out.decode()))


def announce(*lines):
    file = os.environ.get('WMI_DEVICES_FILE', 'wmi-devices.txt')
    with open(file, 'a') as f:
        f.write(''.join(line + '\n' for line in lines))

    def withdraw():
        with open(file) as f:
            kept = [line for line in f if line.rstrip('\n') not in lines]
        with open(file, 'w') as f:
            f.writelines(kept)
    atexit.register(withdraw)


for kind, link in (arg.split('=') for arg in sys.argv[1:]):
    port = open_link(link)
    vid, pid, name = USB[kind]
    usb = 'USB\\VID_%s&PID_%s\\STANDIN-%s' % (vid, pid, os.path.basename(link))
    announce('Win32_PnPEntity|DeviceID=%s|Description=%s' % (usb, name),
             'Win32_SerialPort|DeviceID=%s|PNPDeviceID=%s|Description=%s' % (os.path.basename(link), usb, name))
    print(kind, 'on', link)
    threading.Thread(target=serve, args=(kind, port), daemon=True).start()
signal.signal(signal.SIGINT, lambda *_: sys.exit())
while True:
    signal.pause()
