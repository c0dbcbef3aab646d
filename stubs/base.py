#!/usr/bin/env python3
"""Stand-in for the base station with a logger at address 1 behind it (both are devices).

It makes a new serial port appear (a pseudo-terminal linked as /dev/ttyUSB<n>) and sends '?' until
it reads '@'. Then it reads the program's page frames (adres, page number high and low byte, the
256 bytes of the page, and a check byte: the low byte of the sum of the bytes before it). For each
good frame to address 1 the logger writes the page into the output file at page * 256 and answers
adres, the page number and their check byte. With --silent the logger never answers, as one that
was not reset with the magnet. It prints its port, "ready" and "page N" for each good frame to
address 1. It runs until stopped (Ctrl-C or SIGTERM), then removes its link."""
import argparse, os, select, signal, sys, tty

ADRES, RAMKA = 1, 260


def suma(b):
    return sum(b) & 0xFF


def stand(master, out, silent):
    gotowa, buf = False, b""
    while True:
        if not select.select([master], [], [], 0.5)[0]:
            if not gotowa:
                os.write(master, b"?")
            continue
        buf += os.read(master, 4096)
        if not gotowa:
            gotowa, buf = b"@" in buf, buf.partition(b"@")[2]
            if gotowa:
                print("ready", flush=True)
        while len(buf) >= RAMKA:
            ramka = buf[:RAMKA]
            if suma(ramka[:-1]) != ramka[-1]:
                buf = buf[1:]
                continue
            buf = buf[RAMKA:]
            if ramka[0] != ADRES:
                continue
            nr = ramka[1] * 256 + ramka[2]
            print("page", nr, flush=True)
            if not silent:
                out.seek(nr * 256)
                out.write(ramka[3:-1])
                out.flush()
                os.write(master, ramka[:3] + bytes([suma(ramka[:3])]))


def main():
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument("--out", default="pages.bin", help="the file the logger writes the pages to")
    p.add_argument("--silent", action="store_true", help="the logger does not answer")
    a = p.parse_args()
    port = next(f"/dev/ttyUSB{n}" for n in range(100) if not os.path.lexists(f"/dev/ttyUSB{n}"))
    master, slave = os.openpty()
    tty.setraw(slave)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    os.symlink(os.ttyname(slave), port)
    print(port, flush=True)
    try:
        with open(a.out, "wb") as out:
            stand(master, out, a.silent)
    except KeyboardInterrupt:
        pass
    finally:
        os.unlink(port)


if __name__ == "__main__":
    main()
