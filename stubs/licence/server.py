#!/usr/bin/env python3
"""Stand-in for the TabWeaver licence service (Python 3 stdlib only).

Answers the add-in's validation POST (its LicenseServiceUrl, http://127.0.0.1:8471/api/v1/validate)
the way its LicenseManager expects: a JSON body {"licenseKey", "machineFingerprint", ...} in, a JSON
verdict {"valid": false, "message": ...} out. It recognises no keys: every request is refused, with
a message that says why. It never makes or accepts a key.

Usage: server.py [--port 8471]
"""
import argparse
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def verdict(request):
    """Builds the refusal for one validation request."""
    key = request["licenseKey"]
    shown = key if len(key) <= 8 else key[:4] + "..." + key[-4:]
    return {
        "valid": False,
        "message": "The license key %s was refused: it is not a key this license service has issued." % shown,
    }


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = json.dumps(verdict(json.loads(self.rfile.read(length)))).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8471)
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("licence stand-in on http://127.0.0.1:%d (refuses every key)" % args.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
