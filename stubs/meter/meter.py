#!/usr/bin/env python3
"""Stand-in for a process meter on the serial line: answers Modbus RTU function-06 frames (write
single register) that have a good CRC and one of the addresses given, by echoing them; keeps each
value and prints one line a write; stays silent to anything else.
Usage: meter.py DEVICE ADDR[,ADDR...]"""
import os, sys, tty


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def main():
    fd = os.open(sys.argv[1], os.O_RDWR | os.O_NOCTTY)
    tty.setraw(fd)
    addrs = {int(a) for a in sys.argv[2].split(",")}
    registers = {}
    buf = b""
    while True:
        buf += os.read(fd, 256)
        while len(buf) >= 8:
            frame = buf[:8]
            if frame[1] != 6 or crc16(frame[:6]) != frame[6] | frame[7] << 8:
                buf = buf[1:]
                continue
            buf = buf[8:]
            if frame[0] in addrs:
                code, value = frame[2] << 8 | frame[3], frame[4] << 8 | frame[5]
                registers[frame[0], code] = value
                print("addr %d code %d value %d" % (frame[0], code, value - 0x10000 if value & 0x8000 else value), flush=True)
                os.write(fd, frame)


main()
