"""Stand-in for a serial receipt printer (ESC/POS thermal printer with a USB serial port) on a
pseudo-terminal behind the link given as argument:
    python3 receiptprinter.py bin/COM5 0416:5011 printed.bin
It announces itself to the WMI stand-in as a Win32_SerialPort with the USB id (VID:PID) given, in
the device file WMI_DEVICES_FILE (default wmi-devices.txt beside the link), takes its line out
again when it ends, and appends every byte it is sent to the file given (what was printed).
"""
import atexit, fcntl, os, sys
from ptypeer import open_link

link, usb_id, printed = sys.argv[1:4]
name = os.path.basename(link)
vid, pid = usb_id.upper().split(':')
announce = 'Win32_SerialPort|DeviceID=%s|PNPDeviceID=USB\\VID_%s&PID_%s\\%s|Description=Receipt printer\n' % (name, vid, pid, name)
devices = os.environ.get('WMI_DEVICES_FILE') or os.path.join(os.path.dirname(link), 'wmi-devices.txt')


def withdraw():
    with open(devices, 'r+') as f:
        fcntl.flock(f, fcntl.LOCK_EX)
        lines = [l for l in f if l != announce]
        f.seek(0)
        f.truncate()
        f.writelines(lines)


port = open_link(link)
with open(devices, 'a') as f:
    fcntl.flock(f, fcntl.LOCK_EX)
    f.write(announce)
atexit.register(withdraw)
print('receipt printer', usb_id, 'on', link)
with open(printed, 'ab', buffering=0) as out:
    while True:
        out.write(os.read(port, 4096))
