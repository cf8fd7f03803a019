#!/usr/bin/env python3
"""Stand-in for the update server: serves DIR/www (the envelope update.json and the package
CallaRio.exe that publish.py wrote) over HTTPS on localhost with publish.py's certificate.
Usage: serve.py DIR PORT"""
import functools, http.server, os, ssl, sys

folder, port = sys.argv[1], int(sys.argv[2])
handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=os.path.join(folder, "www"))
server = http.server.ThreadingHTTPServer(("localhost", port), handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(os.path.join(folder, "cert.pem"), os.path.join(folder, "tls.key"))
server.socket = context.wrap_socket(server.socket, server_side=True)
server.serve_forever()
