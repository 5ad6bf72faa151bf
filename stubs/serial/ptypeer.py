"""Serial-device stand-ins: a pseudo-terminal behind a COMn link (Mono opens a port name as a path,
so COM3 is the file COM3 in the program's working directory, bin/).

open_link(path) makes a raw pseudo-terminal, holds its terminal end open (so the program may close
and reopen the port), points the link at it and returns the peer's file descriptor; the link goes
when the stand-in ends. The program that opens the port runs with
LD_PRELOAD=<bin>/libptyshim.so (stubs/native/ptyshim.c), which Mono's SerialPort needs.
"""
import atexit, os, signal, sys, tty


def open_link(path):
    peer, terminal = os.openpty()
    tty.setraw(terminal)
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(terminal), path)
    atexit.register(os.remove, path)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit())
    sys.stdout.reconfigure(line_buffering=True)
    return peer
