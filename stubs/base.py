# Stand-in for the device's ("base") web server, which can't be had here: it serves
# GET /!log behind HTTP Basic auth with the bytes of LOGFILE as they are at each request.
# Usage: python3 stubs/base.py PORT USER PASSWORD LOGFILE   (listens on 127.0.0.1 only)
import base64
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

port, user, password, logfile = sys.argv[1:5]
expected = "Basic " + base64.b64encode((user + ":" + password).encode()).decode()


class Base(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path != "/!log":
            self.send_error(404)
        elif self.headers.get("Authorization") != expected:
            self.send_response(401)
            self.send_header("WWW-Authenticate", 'Basic realm="base"')
            self.send_header("Content-Length", "0")
            self.end_headers()
        else:
            with open(logfile, "rb") as f:
                body = f.read()
            self.send_response(200)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)


HTTPServer(("127.0.0.1", int(port)), Base).serve_forever()
