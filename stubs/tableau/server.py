#!/usr/bin/env python3
"""A stand-in for one Tableau Cloud site (it is not Tableau): serves over https the few calls the
TabWeaver add-in makes - REST sign-in/sign-out and the site's data source list, and the VizQL Data
Service read-metadata and query-datasource - answering from the JSON files in data/ (site, users,
personal access tokens, data sources, their columns and rows). Standard library only.
Usage: server.py --cert CERT --key KEY [--port 443] [--data DIR]"""
import argparse, datetime, json, os, re, ssl, statistics, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

SESSIONS = {}  # token -> {"site": site id, "user": user id}
AGGREGATES = {"SUM", "AVG", "MEDIAN", "COUNT", "COUNTD", "MIN", "MAX", "STDEV", "VAR", "COLLECT"}


def load_site(data_dir):
    with open(os.path.join(data_dir, "site.json"), encoding="utf-8") as f:
        site = json.load(f)
    for ds in site["datasources"]:
        with open(os.path.join(data_dir, ds["file"]), encoding="utf-8") as f:
            table = json.load(f)
        ds["columns"] = table["columns"]
        ds["rows"] = [dict(zip((c["fieldCaption"] for c in table["columns"]), r)) for r in table["rows"]]
    return site


# ---- row-level values ----

def parse_date(v):
    return datetime.date.fromisoformat(str(v)[:10]) if v not in (None, "") else None


def date_part(func, v):
    """YEAR, QUARTER, MONTH, WEEK, DAY give numbers; TRUNC_* give the period's first day."""
    d = parse_date(v)
    if d is None:
        return None
    q = (d.month - 1) // 3 + 1
    parts = {"YEAR": d.year, "QUARTER": q, "MONTH": d.month, "WEEK": d.isocalendar()[1], "DAY": d.day,
             "TRUNC_YEAR": d.replace(month=1, day=1), "TRUNC_QUARTER": d.replace(month=3 * q - 2, day=1),
             "TRUNC_MONTH": d.replace(day=1), "TRUNC_WEEK": d - datetime.timedelta(days=d.weekday()), "TRUNC_DAY": d}
    if func not in parts:
        raise QueryError("Unknown function: " + func)
    return parts[func] if isinstance(parts[func], int) else parts[func].isoformat()


def aggregate(func, values):
    vals = [v for v in values if v is not None]
    if func == "COUNT":
        return len(vals)
    if func == "COUNTD":
        return len(set(map(str, vals)))
    if func == "COLLECT":
        return vals
    if not vals:
        return None
    if func == "SUM":  # rounded so that float sums read as the data's decimals
        return round(sum(vals), 10)
    if func == "AVG":
        return round(sum(vals) / len(vals), 10)
    if func == "MEDIAN":
        return statistics.median(vals)
    if func == "MIN":
        return min(vals)
    if func == "MAX":
        return max(vals)
    if func in ("STDEV", "VAR"):
        if len(vals) < 2:
            return None
        return statistics.stdev(vals) if func == "STDEV" else statistics.variance(vals)
    raise QueryError("Unknown function: " + func)


def same(a, b):
    if isinstance(a, (int, float)) and not isinstance(a, bool) and isinstance(b, (int, float)):
        return float(a) == float(b)
    return str(a).lower() == str(b).lower() if isinstance(a, bool) or isinstance(b, bool) else str(a) == str(b)


class QueryError(Exception):
    pass


# ---- filters ----

def add_months(d, n):
    m = d.month - 1 + n
    return d.replace(year=d.year + m // 12, month=m % 12 + 1, day=1)


def relative_range(f):
    """[start, end) of a relative DATE filter, by periodType, dateRangeType, rangeN, anchorDate."""
    anchor = parse_date(f.get("anchorDate")) or datetime.date.today()
    period, kind, n = f.get("periodType", "DAYS"), f.get("dateRangeType", "CURRENT"), int(f.get("rangeN") or 1)
    months = {"MONTHS": 1, "QUARTERS": 3, "YEARS": 12}.get(period)
    if months:
        start = anchor.replace(day=1, month=(anchor.month - 1) // months * months + 1)
        step = lambda d, k: add_months(d, k * months)
    else:
        days = 7 if period == "WEEKS" else 1
        start = anchor - datetime.timedelta(days=anchor.weekday() if days == 7 else 0)
        step = lambda d, k: d + datetime.timedelta(days=k * days)
    return {"CURRENT": (start, step(start, 1)), "LAST": (step(start, -1), start), "NEXT": (step(start, 1), step(start, 2)),
            "LASTN": (step(start, -n), start), "NEXTN": (step(start, 1), step(start, n + 1)),
            "TODATE": (start, anchor + datetime.timedelta(days=1))}[kind]


def in_range(v, f, lo, hi, conv=lambda x: x):
    kind = f.get("quantitativeFilterType", "RANGE")
    if v is None:
        return kind == "ONLY_NULL" or bool(f.get("includeNulls"))
    if kind == "ONLY_NULL":
        return False
    if kind == "ONLY_NON_NULL":
        return True
    v = conv(v)
    return (kind == "MAX" or lo is None or v >= conv(lo)) and (kind == "MIN" or hi is None or v <= conv(hi))


def keep_row(f, row):
    col = caption_of(f["field"])
    v = row.get(col)
    t = f.get("filterType")
    if t == "SET":
        hit = any(same(v, x) for x in f.get("values") or [])
        return hit != bool(f.get("exclude"))
    if t == "MATCH":
        s = "" if v is None else str(v).lower()
        hit = (f.get("startsWith") is None or s.startswith(f["startsWith"].lower())) and \
            (f.get("endsWith") is None or s.endswith(f["endsWith"].lower())) and \
            (f.get("contains") is None or f["contains"].lower() in s)
        return hit != bool(f.get("exclude"))
    if t == "QUANTITATIVE_NUMERICAL":
        return in_range(v, f, f.get("min"), f.get("max"))
    if t == "QUANTITATIVE_DATE":
        return in_range(v, f, f.get("minDate"), f.get("maxDate"), parse_date)
    if t == "DATE":
        d = parse_date(v)
        if d is None:
            return bool(f.get("includeNulls"))
        start, end = relative_range(f)
        return start <= d < end
    raise QueryError("Unsupported filterType: %s" % t)


def caption_of(field):
    return field.get("fieldCaption") or field.get("fieldName")


def query(ds, q, options):
    known = {c["fieldCaption"] for c in ds["columns"]}
    fields = q.get("fields") or []
    if not fields:
        raise QueryError("The query must name at least one field.")
    for f in fields + [x["field"] for x in q.get("filters") or []]:
        if caption_of(f) not in known:
            raise QueryError("Unknown field: %s" % caption_of(f))
    rows = ds["rows"]
    filters = q.get("filters") or []
    value = lambda f, r: date_part(f["function"], r.get(caption_of(f))) \
        if f.get("function") and f["function"] not in AGGREGATES else r.get(caption_of(f))
    dims = [f for f in fields if f.get("function") not in AGGREGATES]
    group_key = lambda r: tuple(str(value(f, r)) for f in dims)

    def groups(rs, key):
        out = {}
        for r in rs:
            out.setdefault(key(r), []).append(r)
        return out

    for f in filters:  # dimension filters, on each row
        if f.get("filterType") != "TOP" and not f["field"].get("function"):
            rows = [r for r in rows if keep_row(f, r)]
    for f in filters:  # measure filters, on the aggregate of each result group
        if f.get("filterType") == "QUANTITATIVE_NUMERICAL" and f["field"].get("function"):
            col, func = caption_of(f["field"]), f["field"]["function"]
            rows = [r for g in groups(rows, group_key).values()
                    if in_range(aggregate(func, [x.get(col) for x in g]), f, f.get("min"), f.get("max")) for r in g]
    for f in filters:  # TOP/BOTTOM n values of the filter field, ranked by the measure
        if f.get("filterType") == "TOP":
            col, m = caption_of(f["field"]), f["fieldToMeasure"]
            ranked = [(k, aggregate(m.get("function") or "SUM", [x.get(caption_of(m)) for x in g]))
                      for k, g in groups(rows, lambda r: str(r.get(col))).items()]
            ranked.sort(key=lambda kv: (kv[1] is None, kv[1]), reverse=f.get("direction", "TOP") == "TOP")
            keep = {k for k, _ in ranked[:int(f.get("howMany") or 0)]}
            rows = [r for r in rows if str(r.get(col)) in keep]

    names = [f.get("fieldAlias") or (f["function"] + "(" + caption_of(f) + ")" if f.get("function") else caption_of(f))
             for f in fields]
    if options.get("disaggregate"):
        parts = [[r] for r in rows]
    else:
        parts = list(groups(rows, group_key).values())
    out = [[aggregate(f["function"], [x.get(caption_of(f)) for x in g]) if f.get("function") in AGGREGATES
            else value(f, g[0]) for f in fields] for g in parts]
    for f in sorted((f for f in fields if f.get("sortPriority") is not None), key=lambda f: f["sortPriority"], reverse=True):
        i = fields.index(f)
        out.sort(key=lambda r: (r[i] is None, r[i]), reverse=f.get("sortDirection", "ASC") == "DESC")
    if options.get("returnFormat", "OBJECTS") == "ARRAYS":
        return {"data": out}
    return {"data": [dict(zip(names, r)) for r in out]}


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
            self.send(200, query(ds, req.get("query") or {}, req.get("options") or {}))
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
