"""Stand-in for the PIN pad that 007's Ixdara.PINPad drives, on a pseudo-terminal behind the link
given as argument:  python3 pinpad.py bin/COM3
Frames are STX payload ETX LRC (LRC = XOR of payload and ETX); a good frame gets ACK, a bad one
NAK, then the answer if the command has one; an answer that gets NAK is sent again, up to three
times. The card swiped and the PIN entered come from the environment (PINPAD_TRACK2, PINPAD_TRACK1,
PINPAD_PIN); the PIN block is ISO 9564 format 0 (the stand-in holds no working key to encrypt it).
PINPAD_NOISE=1 spoils the LRC of every answer; PINPAD_NOISE=once spoils the LRC of the first frame
received and of the first answer, as a burst of line noise would.
"""
import os, sys
from ptypeer import open_link

STX, ETX, ACK, NAK, FS = 2, 3, 6, 0x15, '\x1c'
TRACK2 = os.environ.get('PINPAD_TRACK2', '4761739001010010=25122011143878089')
TRACK1 = os.environ.get('PINPAD_TRACK1', 'B4761739001010010^CARDHOLDER/TEST^2512201114387808900000')
PIN = os.environ.get('PINPAD_PIN', '1234')
NOISE = {'1': '1', 'once': 'once'}.get(os.environ.get('PINPAD_NOISE'))
keys = set()  # slots holding a key


def lrc(data):
    x = 0
    for b in data:
        x ^= b
    return x


def pin_block(pan):
    pin = ('0%X%s' % (len(PIN), PIN)).ljust(16, 'F')
    return '%016X' % (int(pin, 16) ^ int(pan[-13:-1].rjust(16, '0'), 16))


def answer(cmd):
    if cmd == '14':
        return '1400STANDIN 1.0'
    if cmd == 'M11':
        return 'M1100%-9s%15s%-11s %-13s' % ('STANDIN', '', '000-000-001', 'STANDIN OS 01')
    if cmd == 'SWIPE_ANIM':
        return cmd
    if cmd == 'Q4000':
        return 'Q4.' + TRACK2 + FS + TRACK1
    if cmd == 'Q4002':
        return 'Q403'  # no track encryption
    if cmd.startswith('Z62.'):
        pan = cmd[4:].split(FS)[0]
        return 'Z63.0000' + pin_block(pan) if pan.isdigit() and len(pan) > 12 else 'Z6202'
    if cmd[:2] == '04':
        return '04' + ('F' if cmd[2:] in keys else 'N')
    if cmd[:2] in ('02', '15', '16') and len(cmd) == 35:
        keys.add(cmd[2])
        return cmd
    return None  # 11, Z2 (display), Z8 (idle prompt): no answer


def send(text):
    global NOISE, last
    payload = text.encode('latin-1') + bytes([ETX])
    os.write(port, bytes([STX]) + payload + bytes([lrc(payload) ^ (0xFF if NOISE else 0)]))
    NOISE = None if NOISE == 'once' else NOISE
    last = text


port = open_link(sys.argv[1])
print('PIN pad on', sys.argv[1])
frame = None
last, resends = None, 0  # the answer waiting for its ACK, and how often it was sent again
garbled = NOISE == 'once'  # the next frame received is spoiled
while True:
    for b in os.read(port, 1024):
        if frame is None:
            if b == STX:
                frame = bytearray()
            elif b == NAK:
                print('NAK')
                if last is not None and resends < 3:
                    resends += 1
                    send(last)
            elif b == ACK:
                last, resends = None, 0
        elif frame[-1:] == bytes([ETX]):
            good = lrc(frame) == b and not garbled
            garbled = False
            os.write(port, bytes([ACK if good else NAK]))
            cmd = frame[:-1].decode('latin-1')
            print('<-', repr(cmd) if good else 'bad LRC')
            reply = answer(cmd) if good else None
            if reply is not None:
                resends = 0
                send(reply)
            frame = None
        else:
            frame.append(b)
