#!/usr/bin/env python3
"""Stand-in for RAW/JetDirect network printers on the LAN: listens on 127.0.0.1:9100 (the device
of the RAW-9100 queue) and 127.0.0.2:9100 (a device with no queue yet) and saves the bytes of
each connection to a new file in the folder given as the first argument.
A connection that sends nothing (a port scan) leaves no file."""
import os, socketserver, sys, threading, time

OUT = sys.argv[1] if len(sys.argv) > 1 else '/var/spool/netprinter'


class Job(socketserver.BaseRequestHandler):
    def handle(self):
        chunks = []
        while True:
            data = self.request.recv(65536)
            if not data:
                break
            chunks.append(data)
        if chunks:
            name = os.path.join(OUT, '%d-%d.prn' % (time.time() * 1000, os.getpid()))
            with open(name + '.part', 'wb') as f:
                f.write(b''.join(chunks))
            os.rename(name + '.part', name)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == '__main__':
    os.makedirs(OUT, exist_ok=True)
    threading.Thread(target=Server(('127.0.0.2', 9100), Job).serve_forever, daemon=True).start()
    Server(('127.0.0.1', 9100), Job).serve_forever()
