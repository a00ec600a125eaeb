#!/usr/bin/env python3
"""Stand-in for the Sentry ingest service and the web pipeline config service, for trying the
library on one machine. Python's standard library only.

    python3 stubs/sentry_server.py PORT OUT_DIR

Listens on 127.0.0.1:PORT. A POST to /api/<project>/envelope/ is saved under OUT_DIR (gunzipped
when sent with Content-Encoding: gzip) and answered 200; each event item in it is printed as one
line. A GET serves the files under stubs/web/.
"""
import gzip
import json
import os
import re
import sys
from http.server import HTTPServer, SimpleHTTPRequestHandler

WEB_ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "web")
ENVELOPE_PATH = re.compile(r"^/api/[^/]+/envelope/?$")


def parse_envelope(body):
    """Splits an envelope into its header and (item header, payload) pairs."""
    header_line, _, rest = body.partition(b"\n")
    items = []
    while rest.strip():
        item_line, _, rest = rest.partition(b"\n")
        item_header = json.loads(item_line)
        length = item_header.get("length")
        if length is None:
            payload, _, rest = rest.partition(b"\n")
        else:
            payload, rest = rest[:length], rest[length + 1:]
        items.append((item_header, payload))
    return json.loads(header_line), items


def describe_event(event, attachments):
    """One line for an event: what the library put on it."""
    exception = (event.get("exception") or {}).get("values") or [{}]
    tags = event.get("tags") or {}
    if isinstance(tags, list):
        tags = dict(tags)
    extra = (event.get("contexts") or {}).get("Extra") or {}
    fields = [
        "event_id=" + str(event.get("event_id")),
        "level=" + str(event.get("level")),
        "environment=" + str(event.get("environment")),
        "release=" + str(event.get("release")),
        "user_id=" + str((event.get("user") or {}).get("id")),
        "fingerprint=" + json.dumps(event.get("fingerprint")),
        "tags=" + json.dumps(tags, sort_keys=True),
        "exception=%s: %s" % (exception[-1].get("type"), exception[-1].get("value")),
        "Extra.message=" + str(extra.get("message")),
        "attachments=" + json.dumps(attachments),
    ]
    return " | ".join(fields)


class Handler(SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=WEB_ROOT, **kwargs)

    def do_POST(self):
        if not ENVELOPE_PATH.match(self.path.split("?")[0]):
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Content-Encoding", "").lower() == "gzip":
            body = gzip.decompress(body)
        header, items = parse_envelope(body)
        name = "%s-%s.envelope" % (header.get("event_id", "none"), len(os.listdir(self.server.out_dir)))
        with open(os.path.join(self.server.out_dir, name), "wb") as f:
            f.write(body)
        attachments = [{"name": h.get("filename"), "size": len(p)} for h, p in items if h.get("type") == "attachment"]
        for item_header, payload in items:
            if item_header.get("type") == "event":
                print(describe_event(json.loads(payload), attachments), flush=True)
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.end_headers()
        self.wfile.write(json.dumps({"id": header.get("event_id")}).encode())


def main():
    if len(sys.argv) != 3:
        sys.exit("usage: sentry_server.py PORT OUT_DIR")
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.out_dir = sys.argv[2]
    os.makedirs(server.out_dir, exist_ok=True)
    print("listening on 127.0.0.1:%d" % server.server_port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
