#!/usr/bin/env python3
"""Stand-in for the TabWeaver update manifest service (Python 3 stdlib only).

Serves manifest.json beside this script on GET at /manifest.json. The file is read on every
request, so editing it changes the next answer.
Manifest fields read by the add-in's UpdateEnforcer: latestVersion (an optional update when the
add-in is older), minimumVersion (a forced update when the add-in is older), message, downloadUrl.

Usage: server.py [--port 8472]
"""
import argparse
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

MANIFEST = os.path.join(os.path.dirname(os.path.abspath(__file__)), "manifest.json")


class Handler(BaseHTTPRequestHandler):
    def _send(self, code, body):
        self.send_response(code)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Cache-Control", "no-store")
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path.split("?", 1)[0] != "/manifest.json":
            self._send(404, b'{"error": "not found"}')
            return
        with open(MANIFEST, "rb") as f:
            self._send(200, f.read())


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8472)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("update stand-in on http://127.0.0.1:%d/manifest.json serving %s" % (args.port, MANIFEST), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
