"""Stand-in for the feedback server: on 127.0.0.1 at the port given on the command line, it
answers the request for a target's public settings with its version."""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.send_response(200 if self.path.startswith("/TargetPublicSettings?id=") else 404)
        self.end_headers()
        self.wfile.write(b"1.0-stand-in")


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
