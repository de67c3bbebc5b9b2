#!/usr/bin/env python3
"""A stand-in for one Tableau Cloud site (it is not Tableau): serves over https the few calls the
TabWeaver add-in makes - REST sign-in/sign-out and the site's data source list, and the VizQL Data
Service read-metadata and query-datasource - answering from the JSON files in data/ (site, users,
personal access tokens, data sources, their columns and rows). Standard library only.
Usage: server.py --cert CERT --key KEY [--port 443] [--data DIR]"""
import argparse, json, os, re, ssl, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

SESSIONS = {}  # token -> {"site": site id, "user": user id}


def load_site(data_dir):
    with open(os.path.join(data_dir, "site.json"), encoding="utf-8") as f:
        site = json.load(f)
    for ds in site["datasources"]:
        with open(os.path.join(data_dir, ds["file"]), encoding="utf-8") as f:
            table = json.load(f)
        ds["columns"] = table["columns"]
        ds["rows"] = [dict(zip((c["fieldCaption"] for c in table["columns"]), r)) for r in table["rows"]]
    return site


class QueryError(Exception):
    pass


def query(ds, q):
    """The add-in's one query: the distinct values of its fields, kept to the howMany lowest by the
    MIN of the TOP filter's measure, sorted by sortPriority; returned as ARRAYS."""
    known = {c["fieldCaption"] for c in ds["columns"]}
    fields = q.get("fields") or []
    if not fields:
        raise QueryError("The query must name at least one field.")
    for f in fields + [x["field"] for x in q.get("filters") or []]:
        if f["fieldCaption"] not in known:
            raise QueryError("Unknown field: %s" % f["fieldCaption"])
    rows = ds["rows"]

    def groups(rs, key):
        out = {}
        for r in rs:
            out.setdefault(key(r), []).append(r)
        return out

    for f in q.get("filters") or []:  # the BOTTOM n values of the filter field, ranked by MIN of the measure
        col, m = f["field"]["fieldCaption"], f["fieldToMeasure"]["fieldCaption"]
        ranked = [(k, min((x.get(m) for x in g if x.get(m) is not None), default=None))
                  for k, g in groups(rows, lambda r: str(r.get(col))).items()]
        ranked.sort(key=lambda kv: (kv[1] is None, kv[1]))
        keep = {k for k, _ in ranked[:f["howMany"]]}
        rows = [r for r in rows if str(r.get(col)) in keep]

    out = [[g[0].get(f["fieldCaption"]) for f in fields]
           for g in groups(rows, lambda r: tuple(str(r.get(f["fieldCaption"])) for f in fields)).values()]
    for f in sorted((f for f in fields if f.get("sortPriority") is not None), key=lambda f: f["sortPriority"], reverse=True):
        i = fields.index(f)
        out.sort(key=lambda r: (r[i] is None, r[i]))
    return {"data": out}


# ---- http ----

class Handler(BaseHTTPRequestHandler):
    site = None

    def log_message(self, fmt, *args):
        print("%s %s" % (self.log_date_time_string(), fmt % args), flush=True)

    def send(self, status, obj=None):
        body = b"" if obj is None else json.dumps(obj).encode("utf-8")
        self.send_response(status)
        if obj is not None:
            self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def rest_error(self, status, code, summary, detail):
        self.send(status, {"error": {"code": code, "summary": summary, "detail": detail}})

    def vds_error(self, status, code, message):
        self.send(status, {"errorCode": code, "message": message})

    def body(self):
        n = int(self.headers.get("Content-Length") or 0)
        return json.loads(self.rfile.read(n) or b"{}")

    def session(self):
        return SESSIONS.get(self.headers.get("X-Tableau-Auth") or "")

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def route(self, method):
        url = urlsplit(self.path)
        for verb, pattern, handler in ROUTES:
            m = re.fullmatch(pattern, url.path)
            if m and verb == method:
                try:
                    return handler(self, parse_qs(url.query), *m.groups())
                except (ValueError, KeyError, TypeError, AttributeError) as e:
                    return self.rest_error(400, "400000", "Bad Request", "Malformed request: %r" % (e,))
        self.rest_error(404, "404000", "Resource Not Found", "%s %s is not served here." % (method, url.path))

    def signin(self, qs, ver):
        creds = self.body()["credentials"]
        site = self.site["site"]
        user = None
        if (creds.get("site") or {}).get("contentUrl", "").lower() == site["contentUrl"].lower():
            if "personalAccessTokenName" in creds:
                pat = next((t for t in self.site["personalAccessTokens"] if t["name"] == creds["personalAccessTokenName"]
                            and t["secret"] == creds.get("personalAccessTokenSecret")), None)
                user = pat and next(u for u in self.site["users"] if u["name"] == pat["user"])
            else:
                user = next((u for u in self.site["users"] if u["name"].lower() == str(creds.get("name")).lower()
                             and u["password"] == creds.get("password")), None)
        if user is None:
            return self.rest_error(401, "401001", "Signin Error", "Error signing in to Tableau Server")
        token = uuid.uuid4().hex + "|" + uuid.uuid4().hex + "|" + site["id"]
        SESSIONS[token] = {"site": site["id"], "user": user["id"]}
        self.send(200, {"credentials": {"site": {"id": site["id"], "contentUrl": site["contentUrl"]},
                                        "user": {"id": user["id"]}, "token": token}})

    def signout(self, qs, ver):
        if SESSIONS.pop(self.headers.get("X-Tableau-Auth") or "", None) is None:
            return self.rest_error(401, "401002", "Unauthorized Access", "Invalid authentication credentials were provided.")
        self.send(204)

    def datasources(self, qs, ver, site_id):
        s = self.session()
        if s is None:
            return self.rest_error(401, "401002", "Unauthorized Access", "Invalid authentication credentials were provided.")
        if s["site"] != site_id:
            return self.rest_error(403, "403069", "Forbidden", "The session is not signed in to site " + site_id)
        size, number = int(qs.get("pageSize", ["100"])[0]), int(qs.get("pageNumber", ["1"])[0])
        all_ds = self.site["datasources"]
        page = all_ds[(number - 1) * size: number * size]
        self.send(200, {"pagination": {"pageNumber": str(number), "pageSize": str(size), "totalAvailable": str(len(all_ds))},
                        "datasources": {"datasource": [{"id": d["id"], "name": d["name"], "project": d["project"]} for d in page]}})

    def vds(self, qs, ver, call):
        if self.session() is None:
            return self.vds_error(401, "401002", "Invalid or missing X-Tableau-Auth session token.")
        req = self.body()
        luid = (req.get("datasource") or {}).get("datasourceLuid")
        ds = next((d for d in self.site["datasources"] if d["id"] == luid), None)
        if ds is None:
            return self.vds_error(404, "404934", "Unknown data source: %s" % luid)
        if call == "read-metadata":
            keys = ("fieldName", "fieldCaption", "dataType", "defaultAggregation", "logicalTableId")
            return self.send(200, {"data": [{k: c[k] for k in keys if c.get(k) is not None} for c in ds["columns"]]})
        try:
            self.send(200, query(ds, req.get("query") or {}))
        except (QueryError, KeyError, ValueError, TypeError) as e:
            self.vds_error(400, "400803", "Invalid query: %s" % (e,))


ROUTES = [
    ("POST", r"/api/([\d.]+)/auth/signin", Handler.signin),
    ("POST", r"/api/([\d.]+)/auth/signout", Handler.signout),
    ("GET", r"/api/([\d.]+)/sites/([^/]+)/datasources", Handler.datasources),
    ("POST", r"/api/(v1)/vizql-data-service/(read-metadata|query-datasource)", Handler.vds),
]


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--cert", required=True)
    ap.add_argument("--key", required=True)
    ap.add_argument("--port", type=int, default=443)
    ap.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data"))
    a = ap.parse_args()
    Handler.site = load_site(a.data)
    server = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(a.cert, a.key)
    # The handshake runs on first read, in the request's own thread, so one slow client blocks no other.
    server.socket = ctx.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    print("serving https on port %d" % a.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
