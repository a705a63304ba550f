#!/usr/bin/env python3
# Stands in for the vendor's licence and error-report web service (SOAP "RegSvc",
# http://www.fabrikam.example/Regist/RegSvc.asmx, namespace http://fabrikam.example/Regist)
# that ObvaDex.RegSvc.RegSvc calls. Point the program at it with the appSettings key
# ObvaDex.RegSvc.RegSvc = http://127.0.0.1:<port>/Regist/RegSvc.asmx
#
#   python3 regsvc.py <port> <message-file>
#
# Listens on 127.0.0.1 only (port 0: a free port) and prints "ready <port>" once it listens. ValidateUser / ValidateUser2 always refuse: State None (never Paid),
# id 0. AppMessage appends "p" (product) and "x" (text) to <message-file>, one record per call,
# ended by a line holding only "----". When its standard input is a pipe (a test that started it),
# it stops as soon as that pipe closes, so it never outlives the test run.
import os, stat, sys, threading, datetime, xml.etree.ElementTree as ET
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from xml.sax.saxutils import escape

NS = "http://fabrikam.example/Regist"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"

def envelope(body):
    return ('<?xml version="1.0" encoding="utf-8"?>'
            '<soap:Envelope xmlns:soap="%s" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"'
            ' xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body>%s</soap:Body></soap:Envelope>'
            % (SOAP, body)).encode("utf-8")

def refused(method):
    now = datetime.datetime.utcnow().strftime("%Y-%m-%dT%H:%M:%S")
    return ('<%sResponse xmlns="%s"><%sResult><State>None</State>'
            '<Expire>0001-01-01T00:00:00</Expire><Now>%s</Now><id>0</id>'
            '</%sResult></%sResponse>' % (method, NS, method, now, method, method))

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", "0")))
        call = ET.fromstring(data).find("{%s}Body" % SOAP)[0]
        method = call.tag.split("}")[-1]
        if method in ("ValidateUser", "ValidateUser2"):
            body = refused(method)
        elif method == "AppMessage":
            p = call.findtext("{%s}p" % NS) or ""
            x = call.findtext("{%s}x" % NS) or ""
            with open(self.server.message_file, "a", encoding="utf-8") as f:
                f.write("p: %s\nx: %s\n----\n" % (p, x))
            body = '<AppMessageResponse xmlns="%s" />' % NS
        else:
            self.send_error(500, "unknown call " + method)
            return
        reply = envelope(body)
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)

    def log_message(self, *args):
        pass

if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.message_file = sys.argv[2]
    if stat.S_ISFIFO(os.fstat(0).st_mode):
        threading.Thread(target=lambda: (sys.stdin.read(), os._exit(0)), daemon=True).start()
    print("ready", server.server_address[1], flush=True)
    server.serve_forever()
