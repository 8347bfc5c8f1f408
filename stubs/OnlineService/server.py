#!/usr/bin/env python3
"""Stand-in for the Norvelor online service: the vendor's servers that license
sites and schools, queue work for a site (the "service train") and receive results.

Listens over HTTP at the norvelorEndpoint of settings.json (also the inbound host), and over HTTPS
on 127.0.0.1:443 as train.service.example and train.api.example (named in /etc/hosts; the
certificate comes from make-cert.sh). Everything lives in the data folder (NORVELOR_STANDIN_DATA,
default /tmp/norvelor-online), where a try or test puts work and reads what was posted:
  queue/<site>/*.xml       messages for a site, one handed out per train poll (name order), else "ok"
  heartbeat/<site>/*.xml   messages handed out one per heartbeat, else "NO"
  restart/<site>           a flag: the next "restart" post of the site answers "YES", else "NO"
  mis/<school licence>     "1" for a generic MIS school, "0" for SYMETRO (the meta/mis answer)
  writebacks/<id>          written when a writeback is marked successful: then 200, before it 201
  posts.log                every request received, one JSON object a line
Licence checks (licence/<type>) and magic keys always refuse (403).
"""
import json
import os
import ssl
import sys
import threading
import urllib.parse
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

DATA = os.environ.get("NORVELOR_STANDIN_DATA", "/tmp/norvelor-online")
HERE = os.path.dirname(os.path.abspath(__file__))
LOCK = threading.Lock()


def path(*parts):
    return os.path.join(DATA, *parts)


def take(folder):
    """Removes and returns the first queued message of a folder, or None."""
    with LOCK:
        names = sorted(n for n in os.listdir(folder) if n.endswith(".xml")) if os.path.isdir(folder) else []
        if not names:
            return None
        with open(os.path.join(folder, names[0]), encoding="utf-8") as f:
            message = f.read()
        os.remove(os.path.join(folder, names[0]))
        return message


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body=""):
        data = body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def handle_any(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length).decode("utf-8") if length else ""
        form = {k: v[0] for k, v in urllib.parse.parse_qs(body, keep_blank_values=True).items()} \
            if "form-urlencoded" in (self.headers.get("Content-Type") or "") else None
        host = (self.headers.get("Host") or "").split(":")[0]
        route = urllib.parse.urlparse(self.path).path.strip("/").split("/")
        with LOCK:
            os.makedirs(DATA, exist_ok=True)
            with open(path("posts.log"), "a", encoding="utf-8") as log:
                log.write(json.dumps({"method": self.command, "host": host, "path": self.path,
                                      "form": form, "body": None if form is not None else body}) + "\n")
        form = form or {}
        if host in ("train.service.example", "train.api.example"):
            route = route[1:]  # v1.0
        first = route[0] if route else ""
        if first in ("licence", "magic_key"):
            return self.answer(403, "refused")
        if first == "sites" and len(route) == 2:
            return self.answer(200, take(path("queue", route[1])) or "ok")
        if first == "writebacks" and len(route) == 3 and route[2] == "successful":
            os.makedirs(path("writebacks"), exist_ok=True)
            open(path("writebacks", route[1]), "w").close()
            return self.answer(200, "ok")
        if first == "writebacks" and len(route) == 2:
            return self.answer(200 if os.path.exists(path("writebacks", route[1])) else 201, "")
        if first == "schools" and route[-1] == "attendance-writebacks":
            return self.answer(201, "")
        if route == ["symetro", "heartbeat"]:
            site = ""
            try:
                site = ET.fromstring(form.get("payload", "")).findtext("site_id") or ""
            except ET.ParseError:
                pass
            return self.answer(200, take(path("heartbeat", site)) or "NO")
        if first == "restart":
            flag = path("restart", form.get("site_id", ""))
            if form.get("site_id") and os.path.exists(flag):
                os.remove(flag)
                return self.answer(200, "YES")
            return self.answer(200, "NO")
        if route == ["meta", "mis"]:
            mis = path("mis", form.get("school_licence", ""))
            generic = open(mis).read().strip() if form.get("school_licence") and os.path.exists(mis) else "0"
            return self.answer(200, "<mis><generic>" + generic + "</generic></mis>")
        if first in ("register", "verify", "symetro", "import"):
            return self.answer(200, "ok")
        return self.answer(404, "unknown endpoint")

    do_GET = do_POST = do_PUT = handle_any

    def log_message(self, format, *args):
        pass


def main():
    settings = sys.argv[1] if len(sys.argv) > 1 else os.path.join(HERE, "..", "..", "012_BelroRio", "settings.json")
    endpoint = urllib.parse.urlparse(json.load(open(settings))["norvelorEndpoint"])
    servers = [ThreadingHTTPServer((endpoint.hostname, endpoint.port or 80), Handler)]
    cert = path("tls", "server.pem")
    if os.path.exists(cert):
        https = ThreadingHTTPServer(("127.0.0.1", 443), Handler)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, path("tls", "server.key"))
        https.socket = context.wrap_socket(https.socket, server_side=True)
        servers.append(https)
    for server in servers[1:]:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("online service stand-in listening at", endpoint.geturl(), "and https://127.0.0.1:443" if len(servers) > 1 else "", flush=True)
    servers[0].serve_forever()


if __name__ == "__main__":
    main()
