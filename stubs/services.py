"""Stand-in for the Zaldaren web services, on 127.0.0.1: GET serves FOLDER's files (products,
installers); POST /reports appends the body to FOLDER/reports.log; any other POST is 404.
Usage: python3 stubs/services.py FOLDER [PORT]"""
import functools, http.server, os, sys

folder = sys.argv[1]


class Handler(http.server.SimpleHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.path != "/reports":
            return self.send_error(404)
        with open(os.path.join(folder, "reports.log"), "ab") as log:
            log.write(body + b"\n")
        self.send_response(204)
        self.end_headers()


port = int(sys.argv[2]) if len(sys.argv) > 2 else 5080
http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder)).serve_forever()
