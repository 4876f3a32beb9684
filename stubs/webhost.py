#!/usr/bin/env python3
"""Stand-in for every remote server the app talks to: an HTTP proxy that answers from a folder.

Usage: python3 stubs/webhost.py PORT ROOT
With http_proxy=http://127.0.0.1:PORT, a request for http://HOST/PATH is answered with the file ROOT/HOST/PATH;
a folder answers 200 with an empty body, anything missing answers 404.
"""
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = url.hostname or (self.headers.get('Host') or '').split(':')[0]
        local = os.path.normpath(os.path.join(ROOT, host, unquote(url.path).lstrip('/')))
        if not local.startswith(ROOT) or not os.path.exists(local):
            self.send_response(404)
            self.send_header('Content-Length', '0')
            self.end_headers()
            return
        body = b'' if os.path.isdir(local) else open(local, 'rb').read()
        self.send_response(200)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == '__main__':
    ROOT = os.path.abspath(sys.argv[2])
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
