"""Stand-in for the feedback server: on 127.0.0.1 at the port given on the command line, it
answers the request for a target's public settings with its version."""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

VERSION = b"1.0-stand-in"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if not self.path.startswith("/TargetPublicSettings?id="):
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(len(VERSION)))
        self.end_headers()
        self.wfile.write(VERSION)


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
