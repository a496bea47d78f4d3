# Stands in for the remote call-center API, which can't be reached from here. It answers
# POST /v20160818/user/queryUserState/<account> from the table in stubs/accounts.json (or the
# file named by ACCOUNTS), after checking the Authorization header and the sig.
import base64, hashlib, json, os
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

TABLE = os.environ.get("ACCOUNTS") or os.path.join(os.path.dirname(os.path.abspath(__file__)), "accounts.json")
PREFIX = "/v20160818/user/queryUserState/"


class Api(BaseHTTPRequestHandler):
    def do_POST(self):
        # Behind http_proxy the request line holds the absolute URL; urlsplit reads both forms.
        url = urlsplit(self.path)
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        status, reply = self.answer(url, body)
        data = json.dumps(reply).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json;charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def answer(self, url, body):
        with open(TABLE, encoding="utf-8") as f:
            accounts = json.load(f)
        account = url.path[len(PREFIX):] if url.path.startswith(PREFIX) else None
        if account not in accounts:
            return 401, {"success": False, "message": "unknown account"}
        try:
            name, _, stamp = base64.b64decode(self.headers.get("Authorization", "")).decode().partition(":")
        except ValueError:
            name = stamp = ""
        if name != account or not stamp:
            return 401, {"success": False, "message": "bad Authorization"}
        sig = hashlib.md5((account + accounts[account]["secret"] + stamp).encode()).hexdigest().upper()
        if parse_qs(url.query).get("sig") != [sig]:
            return 401, {"success": False, "message": "wrong sig"}
        exten = str(body.get("exten"))
        if exten not in accounts[account]["extens"]:
            return 404, {"success": False, "message": "unknown exten " + exten}
        return 200, {"success": True, "exten": exten, "state": accounts[account]["extens"][exten]}


HTTPServer(("127.0.0.1", 8081), Api).serve_forever()
