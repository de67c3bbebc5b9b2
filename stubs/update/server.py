#!/usr/bin/env python3
"""Stand-in for the TabWeaver update manifest service (Python 3 stdlib only).

Serves the manifest file (default: manifest.json beside this script) on GET at the manifest path
(default /manifest.json). The file is read on every request, so editing it changes the next answer.
Manifest fields read by the add-in's UpdateEnforcer: latestVersion (an optional update when the
add-in is older), minimumVersion (a forced update when the add-in is older), message, downloadUrl.

Usage: server.py [--host 127.0.0.1] [--port 8472] [--path /manifest.json] [--manifest FILE]
"""
import argparse
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    path_served = "/manifest.json"
    manifest_file = None

    def _send(self, code, body, content_type="application/json; charset=utf-8"):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.send_header("Cache-Control", "no-store")
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path.split("?", 1)[0] != self.path_served:
            self._send(404, b'{"error": "not found"}')
            return
        try:
            with open(self.manifest_file, "rb") as f:
                body = f.read()
            json.loads(body.decode("utf-8"))
        except (OSError, ValueError) as e:
            self._send(500, json.dumps({"error": "manifest unreadable: %s" % e}).encode("utf-8"))
            return
        self._send(200, body)


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=8472)
    parser.add_argument("--path", default="/manifest.json")
    parser.add_argument("--manifest", default=os.path.join(here, "manifest.json"))
    args = parser.parse_args()
    Handler.path_served = args.path
    Handler.manifest_file = os.path.abspath(args.manifest)
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print("update stand-in on http://%s:%d%s serving %s" % (args.host, args.port, args.path, Handler.manifest_file), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
