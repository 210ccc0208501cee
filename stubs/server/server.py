#!/usr/bin/env python3
# Stand-in for the station server www.dalleren.example, which cannot be had here: a small HTTP server
# on 127.0.0.1 that the program reaches through its http_proxy setting, so MM keeps its URL. It
# answers the station list, built from stations.tsv beside it, and the stations' logos from logos/;
# any other path gets 404. Usage: server.py [port] (8780 when none is given).
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
HOST = 'www.dalleren.example'


def station_list():
    with open(os.path.join(HERE, 'stations.tsv'), encoding='utf-8') as f:
        rows = [line.rstrip('\n').split('\t') for line in f if line.strip()]
    stations = ''.join(
        '<station><id>%s</id><name>%s</name><url>%s</url><logo>http://%s/pocket/logos/%s.png</logo></station>'
        % (escape(sid), escape(name), escape(url), HOST, escape(sid)) for sid, name, url in rows)
    return ('<stations>%s</stations>' % stations).encode('utf-8')


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        logo = os.path.join(HERE, 'logos', os.path.basename(url.path))
        body = None
        if url.netloc in (HOST, '') and url.path == '/pocket/data/wma_stations.php':
            body, kind = station_list(), 'text/xml; charset=utf-8'
        elif url.netloc in (HOST, '') and url.path.startswith('/pocket/logos/') and os.path.isfile(logo):
            with open(logo, 'rb') as f:
                body, kind = f.read(), 'image/png'
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 8780), Handler).serve_forever()
