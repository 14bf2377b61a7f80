#!/usr/bin/env python3
"""Stand-in for the Gallerel Web API's certificate store (the agent's ApiCertificateStore), Python
standard library only. It keeps in memory the certificates it is given and hands them back:

- POST /certificates with {"Subject": "...", "Pfx": "<Base64 PFX>"} stores a certificate;
- GET /certificates?subject=... answers the stored PFX texts of that subject as a JSON array.

Usage: webapi_standin.py PORT
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

CERTIFICATES = {}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path.rstrip("/") != "/certificates":
            return self.answer(404, {"error": "not found"})
        subject = parse_qs(url.query).get("subject", [""])[0]
        self.answer(200, CERTIFICATES.get(subject, []))

    def do_POST(self):
        if urlparse(self.path).path.rstrip("/") != "/certificates":
            return self.answer(404, {"error": "not found"})
        certificate = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        if not certificate.get("Subject") or not certificate.get("Pfx"):
            return self.answer(400, {"error": "Subject and Pfx are required"})
        CERTIFICATES.setdefault(certificate["Subject"], []).append(certificate["Pfx"])
        self.answer(201, {"subject": certificate["Subject"]})


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
