#!/usr/bin/env python3
# Stand-in for the outside IP location service that the login page calls (its URL is the site's IpInfoUrl setting).
# Answers one tab-separated line: ip, country, area, region, city, isp, worked out from the address asked for (?ip=).
import ipaddress, sys, urllib.parse
from http.server import BaseHTTPRequestHandler, HTTPServer

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        ip = ipaddress.ip_address(urllib.parse.parse_qs(urllib.parse.urlparse(self.path).query)['ip'][0])
        if ip.is_loopback: region, isp = '本机', '本机'
        elif ip.is_private: region, isp = '局域网', '内网'
        else: region, isp = '互联网', '未知'
        net = ipaddress.ip_network(f'{ip}/16', strict=False) if ip.version == 4 else ip
        body = '\t'.join([str(ip), '保留地址' if ip.is_private else '未知', '', region, str(net), isp]).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass

server = HTTPServer(('127.0.0.1', 0), Handler)
with open(sys.argv[1], 'w') as f:
    f.write(str(server.server_port))
server.serve_forever()
