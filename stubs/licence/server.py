#!/usr/bin/env python3
"""Stand-in for the TabWeaver licence service (Python 3 stdlib only).

Answers POST requests on the validation path (default /api/v1/validate) the way the add-in's
LicenseManager expects: a JSON body {"licenseKey", "machineFingerprint", ...} in, a JSON verdict
{"valid": false, "message": ...} out. It recognises no keys: every request is refused, with a
message that says why. It never makes or accepts a key.

Usage: server.py [--host 127.0.0.1] [--port 8471] [--path /api/v1/validate]
"""
import argparse
import json
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def verdict(request):
    """Builds the refusal for one validation request."""
    if not isinstance(request, dict):
        return 400, {"valid": False, "message": "The license request could not be read."}
    key = str(request.get("licenseKey") or "").strip()
    fingerprint = str(request.get("machineFingerprint") or "").strip()
    if not key:
        return 400, {"valid": False, "message": "No license key was sent."}
    if not fingerprint:
        return 400, {"valid": False, "message": "No machine fingerprint was sent with the license key."}
    shown = key if len(key) <= 8 else key[:4] + "..." + key[-4:]
    return 200, {
        "valid": False,
        "message": "The license key %s was refused: it is not a key this license service has issued." % shown,
    }


class Handler(BaseHTTPRequestHandler):
    path_served = "/api/v1/validate"

    def _send(self, code, payload):
        body = json.dumps(payload).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        if self.path.split("?", 1)[0] != self.path_served:
            self._send(404, {"error": "not found"})
            return
        length = int(self.headers.get("Content-Length") or 0)
        raw = self.rfile.read(length) if length > 0 else b""
        try:
            request = json.loads(raw.decode("utf-8")) if raw else None
        except (ValueError, UnicodeDecodeError):
            request = None
        code, payload = verdict(request)
        self._send(code, payload)

    def do_GET(self):
        self._send(405, {"error": "use POST"})


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=8471)
    parser.add_argument("--path", default="/api/v1/validate")
    args = parser.parse_args()
    Handler.path_served = args.path
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print("licence stand-in on http://%s:%d%s (refuses every key)" % (args.host, args.port, args.path), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
